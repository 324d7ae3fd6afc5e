/*
 * Opens a parallel section. On entry it records a finished FlowItem with PartName "系统" at the
 * event's level, copies the key info and label from the current task, adds the item to the flow
 * and makes it current. LevelCode and CurrentLevelMax are read live from the flow's current task
 * rather than stored, and default to "00" and 0 when there is no owner or task. The "系统" record is
 * the start point that ParallelEnd.AllSubflowCode uses when it collects branch levels.
 */
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System.Collections;
using System.Runtime.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    /// <summary>
    /// 并行流程开始
    /// </summary>
    [Serializable, Category("通用步骤"),
        Design("并行流程开始", "适用于流程环节中存在并行流程的情况", Sort = 1, Visible = true)
    ]
    public class ParallelStart : ParallelStartActivity
    {
        /// <summary>
        /// 扩展属性
        /// </summary>
        [Design("步骤扩展属性", "步骤扩展属性"), DataMember, Category("基本信息")]
        public BusinessPropertyCollection ExtendedProperty { get; set; } = new BusinessPropertyCollection();

        /// <summary>
        /// 流程任务项
        /// </summary>
        [Browsable(false), XmlIgnore, JsonIgnore]
        public virtual BusinessProcessflow Flow
        {
            // Owner must be a BusinessProcessflow, because the cast throws otherwise.
            get { return (BusinessProcessflow)Owner!; }
        }

        /// <summary>
        /// 并行信息,并行名称  <并行键,并行值>
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public override IDictionary ParalleInfo
        {
            get
            { 
                // Builds a new single-entry list on every read, with "系统" as both key and value.
                return new SortedList() { { "系统", "系统" } }; 
            }
        }

        /// <summary>
        /// 该活动所在步骤级号
        /// </summary>
        public override string? LevelCode 
        { 
            get
            {
                // Checked first because with a null owner Flow is null and reading
                // Flow.CurrentTask would throw.
                if(Owner == null)
                {
                    return "00";
                }
                var item = Flow.CurrentTask;
                if(item == null)
                {
                    return "00";
                }
                else
                {
                    // Writes the current task's level back into the base property, so base members
                    // reading it see the same value.
                    base.LevelCode = item.LevelCode;
                    return base.LevelCode;
                }
            }
            set => base.LevelCode = value;
        }

        /// <summary>
        /// 最大当前级号
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public override int CurrentLevelMax 
        {
            get
            {
                // The result comes from the current task's ID, not from a level code.
                return GetMaxCurrentLevelCode();
            }
            protected set => base.CurrentLevelMax = value;
        }

        /// <summary>
        /// 异步进入活动
        /// </summary>
        public override Task EnterAsync(ProcessflowEventArgs e)
        {
            // Flow.CurrentTask must not be null here, because its KeyInfo and KeyLabel are read
            // without a null check.
            var currentTask = Flow.CurrentTask;
            flowItem = new FlowItem()
            {
                StartTime = DateTime.Now,
                FinishTime = DateTime.Now,
                PartName = "系统",
                TaskStat = FlowItemStatus.图元运行结束,
                AutoFinish = 1,
                EnableCalculate = 1,
                LevelCode = e.LevelCode,
                KeyInfo = (currentTask.KeyInfo ?? ""),
                KeyLabel = (currentTask.KeyLabel ?? ""),
                TaskName = Name
            };
            Flow.AddTask(new FlowItem[] { flowItem }, this);
            Flow.CurrentTaskId = flowItem.TaskID;
            Flow.Logger.LogMessage($"Enter，TaskID={flowItem.TaskID}", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            return base.EnterAsync(e);
        }

        /// <summary>
        /// 异步退出活动
        /// </summary>
        /// <returns></returns>
        public override Task ExitAsync(ProcessflowEventArgs args)
        {
            // Start and finish were both set at creation, so this is near zero; negative values
            // are shown as 0.
            double elapsed = ((flowItem?.FinishTime ?? DateTime.Now) - (flowItem?.StartTime ?? DateTime.Now)).TotalMilliseconds;
            Flow.Logger.LogMessage($"Exit，耗时={((elapsed < 0) ? 0 : elapsed)}毫秒", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            return base.ExitAsync(args);
        }

        /// <summary>
        /// 获得当前任务的任务编号
        /// </summary>
        /// <returns></returns>
        private int GetMaxCurrentLevelCode()
        {
            // Returns 0 when there is no flow or no current task.
            var item = Flow?.CurrentTask;
            return item?.TaskID ?? 0;
        }

        /// <summary>
        /// 获取流程项目键
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>返回实际序列化对客户端流程项目键</returns>
        public string ToFlowItemKey(string key)
        {
            // "Temp" becomes "Temp_Value", "Temp_Value" stays the same, and blank keys are
            // returned as they are.
            if (!string.IsNullOrWhiteSpace(key) && !key.EndsWith("_Value"))
            {
                key += "_Value";
            }
            return key;
        }

        /// <summary>
        /// 当前任务信息
        /// </summary>
        private FlowItem? flowItem;
    }
}
