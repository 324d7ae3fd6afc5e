/*
 * Decides a transition by checking which choice was recorded on a named task of the flow instance.
 * The Transition setter fills in the task name and the expected choice from the transition's
 * source and sink when they are still empty. Expression renders them through the mask set in the
 * constructor. Validate rejects a name that matches no activity and is not the root. Eval finds
 * the relevant flow item and tests whether its recorded choices include the expected one.
 */
using System;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;


namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions
{
    /// <summary>
    /// 选择条件
    /// </summary>
    [Serializable]
    [DesignAttribute("选择条件", "通过判断当前用户的选择信息判断条件结果",Visible =false)]
    public class ChoiceCondition : BusinessCondition
    {
        /// <summary>
        /// Step name whose flow item is inspected; it is shared with ActivityRowName and filled
        /// from Transition.Source when empty.
        /// </summary>
        private String _name;
        private String _choice;
        /// <summary>
        /// While false, the Transition setter may fill _name and _choice, and Eval requires a
        /// matching choice on items that are not history data.
        /// </summary>
        private bool _finished;

        public ChoiceCondition()
        {
            this.ExpressionMask = "{0}.Choice={1}";
        }

        /// <summary>
        /// 验证对象是否有效
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public override ValidateObject Validate(ProcessflowBuilder builder)
        {
            // The name passes if the Activities indexer yields an object for it or if it equals
            // the root activity's name.
            if (builder.Activities[_name] == null && builder.Root.Name != _name)
            {
                String msg = String.Format("选择条件的步骤名：{0} 必须为已存在的步骤名称", ActivityRowName);
                Trace.WriteLine(msg);
                return new ValidateObject(this)
                {
                    Error = new Exception(msg)
                };
            }
            return base.Validate(builder);
        }

        /// <summary>
        /// 计算条件的结果
        /// </summary>
        /// <param name="args">参数</param>
        /// <returns></returns>
        public override ConditionResult Eval(ProcessflowEventArgs args)
        {
            try
            {
                int taskId = (int)args.DataItems["CurrentTask"];
                FlowItem flowItem = (Owner as BusinessProcessflow).CurrentTask;
                // CurrentTask is used only when it belongs to the named step at the same level
                // code. Otherwise Eval takes the item of that step and level that is marked for
                // calculation, has a non-empty choice and has the highest TaskID.
                if (flowItem.TaskName != _name || flowItem.LevelCode != args.LevelCode)
                {
                    //找到已经计算过的任务
                    flowItem = (Owner as BusinessProcessflow).Instance.FlowItems.Where(t => t.EnableCalculate == 1 && t.TaskName == _name && !string.IsNullOrEmpty(t.Choice) && t.LevelCode == args.LevelCode)
                        .OrderByDescending(t => t.TaskID).FirstOrDefault();
                    if (flowItem == null)
                    {
                        //没有找到等待计算
                        return this.NOTOperator(ConditionResult.Invalid);
                    }
                }

                if (flowItem.Choice == null)
                {
                    //没有选择结果
                    return this.NOTOperator(ConditionResult.Invalid);
                }

                // Choices are stored pipe-separated, so a recorded "Approve|Escalate" satisfies an
                // expected choice of "Escalate". The match is exact and case-sensitive.
                List<String> taskChoices = new List<String>(flowItem.Choice.Split('|'));
                if (!_finished)
                {
                    // History-data items are accepted whatever their recorded choice.
                    if (flowItem.TaskStat != FlowItemStatus.HistoryData && !taskChoices.Contains(_choice))
                    {
                        return this.NOTOperator(ConditionResult.Invalid);
                    }
                }
                return this.NOTOperator(ConditionResult.Valid);
            }
            catch (Exception ex)
            {
                // Any failure surfaces as one exception carrying the condition's Label, including
                // a missing CurrentTask entry or an Owner that is not a BusinessProcessflow.
                throw new Exception(string.Format("无法计算步骤的条件:{0}", Label), ex);
            }

        }

        /// <summary>
        /// 获取或设置连接对象[XmlIgnore]
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public override Transition Transition
        {
            get
            {
                return base.Transition;
            }
            set
            {
                base.Transition = value;
                // Only empty fields are filled, so values set explicitly through ActivityRowName
                // or Choice survive when the transition is reassigned.
                if (null != base.Transition && !this._finished)
                {
                    if (string.IsNullOrEmpty(_name))
                        _name = base.Transition.Source;
                    if (string.IsNullOrEmpty(_choice))
                        _choice = base.Transition.Sink;
                }

            }
        }


        /// <summary>
        /// 获取表达式
        /// </summary>
        public override String Expression
        {
            get
            {
                // The expression is always built from the fields: step "Review" and choice "Pass"
                // give "Review.Choice=Pass". A value passed to the setter only reaches the base
                // property.
                return string.Format(ExpressionMask, this._name, this._choice);
            }
            set
            {
                base.Expression = value;
            }
        }


        /// <summary>
        /// 步骤名称
        /// </summary>
        [DesignAttribute("步骤名", "对应步骤地名称")]
        [CategoryAttribute("基本信息")]
        [DataMember]
        public String ActivityRowName
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
            }
        }
        /// <summary>
        /// 选择结果
        /// </summary>
        [DesignAttribute("选择结果", "选择结果")]
        [CategoryAttribute("基本信息")]
        [DataMember]
        public String Choice
        {
            get
            {
                return _choice;
            }
            set
            {
                if (_choice != value)
                {
                    _choice = value;
                }
            }
        }
    }
}
