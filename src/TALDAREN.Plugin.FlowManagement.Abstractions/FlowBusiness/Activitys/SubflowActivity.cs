/*
 * Starts a nested flow from inside a parent flow, with both entry and exit run asynchronously.
 * ProcessflowID, IsEmbedded and Mapping are set in the designer and select the child flow and the
 * parameters passed between parent and child. EnterAsync records a FlowItem for the step, then
 * stores the parent's case ID, process name and the new task ID in properties that are excluded
 * from XML and JSON. The constants beginning with "@" name the parameters exchanged with the
 * child.
 */
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    /// <summary>
    /// 子流程活动
    /// </summary>
    [Serializable, Category("通用步骤"),
        Design("子流程", "子流程运算环节", Visible = true, Sort = 0)
    ]
    public class SubflowActivity : BusinessActivity
    {
        /// <summary>
        /// 获取子流程启动进入方式
        /// </summary>
        public override ActivityRunMode EnterMode
        {
            // Async is returned for entry regardless of configuration, and ExitMode below does the
            // same for exit.
            get { return ActivityRunMode.Async; }
        }

        /// <summary>
        /// 获取子流程启动退出方式
        /// </summary>
        public override ActivityRunMode ExitMode
        {
            get { return ActivityRunMode.Async; }
        }

        /// <summary>
        /// 子流程编号，需要启动的子流程的流程编号
        /// </summary>
        [Design("子流程编号", "需要启动的子流程的流程编号"), DataMember, Category("基本信息")]
        public int ProcessflowID { get; set; }

        /// <summary>
        /// 流程嵌套
        /// </summary>
        [Design("流程嵌套", "是否将子流程定义嵌套入父流程", Visible = false), DataMember, Category("基本信息")]
        public bool IsEmbedded { get; set; } = true;

        /// <summary>
        /// 参数对照表
        /// </summary>
        [Design("参数对照表", "父子流程做参数传递的时候的参数对照表"), DataMember, Category("基本信息")]
        public ParameterMapCollection Mapping { get; set; } = new ParameterMapCollection();

        /// <summary>
        /// 父流程名称
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string? ParentInstanceName { get; set; }

        /// <summary>
        /// 父流程执行实例编号
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string? ParentCaseID { get; set; }

        /// <summary>
        /// 父流程任务标识
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public int ParentTask { get; set; }

        /// <summary>
        /// 流程任务项
        /// </summary>
        [Browsable(false), XmlIgnore, JsonIgnore]
        public virtual BusinessProcessflow Flow
        {
            get { return (BusinessProcessflow)Owner!; }
        }

        /// <summary>
        /// 异步进入活动
        /// </summary>
        public override Task EnterAsync(ProcessflowEventArgs e)
        {
            // No FinishTime or TaskStat is set, so the record stays open, unlike the parallel
            // records. PartName is "System", not "系统", so ParallelEnd never uses this record as
            // its start point.
            flowItem = new FlowItem()
            {
                StartTime = DateTime.Now,
                TaskName = Name,
                Alias = Alias,
                PartName = "System",
                LevelCode = e.LevelCode,
            };
            var currentTask = ((BusinessProcessflow)Owner!).CurrentTask;
            // The event's level key wins, then the current task's, then an empty string.
            // currentTask is dereferenced only when e.LevelKey or e.LevelLabel is null.
            flowItem.KeyInfo = e.LevelKey ?? currentTask.KeyInfo ?? "";
            flowItem.KeyLabel = e.LevelLabel ?? currentTask.KeyLabel ?? "";

            Flow.AddTask(new FlowItem[] { flowItem }, this);
            // The parent data is captured after AddTask, so ParentTask holds the item's TaskID as
            // it stands once the item has been added.
            ParentCaseID = ((BusinessProcessflow)Owner!).CaseId;
            ParentInstanceName = ((BusinessProcessflow)Owner!).Instance.ProcName;
            ParentTask = flowItem.TaskID;
            Flow.CurrentTaskId = flowItem.TaskID;
            Flow.Logger.LogMessage($"Enter，TaskID={flowItem.TaskID}", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            return base.EnterAsync(e);
        }

        /// <summary>
        /// 参数传递到子流程
        /// </summary>
        public const string ParameterParentCase = "@ParentCase";

        /// <summary>
        /// 参数传递父流程中的任务项
        /// </summary>
        public const string ParameterParentTask = "@ParentTask";

        /// <summary>
        /// 传回父流程的子流程执行实例
        /// </summary>
        public const string ParameterSubflowCase = "@SubflowCase";

        /// <summary>
        /// 当前任务信息
        /// </summary>
        private FlowItem? flowItem;
    }
}
