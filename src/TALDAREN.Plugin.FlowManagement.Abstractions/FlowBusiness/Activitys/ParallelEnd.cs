/*
 * Joins the branches of a parallel section. Each incoming branch calls CanEnterAsync, which counts
 * arrivals in _canEnter against the number of preceding activities and releases _semaphore once
 * the WaitMode condition is met. EnterAsync waits on that semaphore, then records an already
 * finished FlowItem and makes it the current task. EndingParallelProcess force-finishes the open
 * items under a level. AllSubflowCode and GetParentInfo work out sibling branch levels and the
 * parent key and label from level codes through ParallelHelper.
 */
using System.Collections;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System.Runtime.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    /// <summary>
    /// 并行流程结束
    /// </summary>
    [Serializable, Category("通用步骤"),
        Design("并行流程结束", "当运行到并行流程结束步骤时，通过其内部的逻辑运算规则，结束整个并行流程", Sort = 1, Visible = true)
    ]
    public class ParallelEnd : ParallelEndActivity
    {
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
        /// 结束并行流程
        /// </summary>
        public override void EndingParallelProcess(string fartherLevel)
        {
            // Matches the level itself and every item whose level code starts with it, which
            // covers nested branches. Items that already have a FinishTime keep their state.
            foreach (var t in Flow.Instance.FlowItems.Where(t => t.LevelCode == fartherLevel || t.LevelCode.StartsWith(fartherLevel!)))
            {
                if (t.FinishTime == null)
                {
                    t.AutoFinish = 1; //自动结束
                    t.TaskStat = FlowItemStatus.图元运行结束;
                    t.FinishTime = DateTime.Now;
                }
            }
        }

        /// <summary> 
        /// 判断是否可以进入该活动。
        /// </summary>
        /// <param name="args">流程事件参数</param>
        /// <returns>如果可以进入该活动则返回True，否则返回False</returns>
        public override async Task<bool> CanEnterAsync(ProcessflowEventArgs args)
        {
            bool? canEnter = null;
            // This is recomputed on every call. When Flow or the predecessor list is null it stays
            // null, and the equality checks below are then never true.
            _transitionCount = Flow?.LastActivitie(this)?.Count;
            switch (WaitMode)
            {
                case WaitMode.FirstEntry:
                    // FirstEntry example with 3 incoming branches: call 1 releases the semaphore
                    // and goes on to the base check, calls 2 and 3 return false, and call 3 also
                    // resets the counter so the next round starts again from 1.
                    var entered = Interlocked.Increment(ref _canEnter);

                    if (entered == 1)
                    {
                        _semaphore.Release();
                    }
                    else
                    {
                        canEnter = false;
                    }

                    if (entered == _transitionCount)
                    {
                        Interlocked.Exchange(ref _canEnter, 0);
                    }
                    break;
                case WaitMode.AllArrive:
                    // AllArrive example with 3 incoming branches: calls 1 and 2 return false, and
                    // call 3 releases the semaphore, resets the counter and goes on to the base
                    // check.
                    var arrived = Interlocked.Increment(ref _canEnter);
                    if (arrived == _transitionCount)
                    {
                        _semaphore.Release();
                        Interlocked.Exchange(ref _canEnter, 0);
                    }
                    else
                    {
                        canEnter = false;
                    }
                    break;
                default:
                    break;
            }
            // The base rule decides only when the wait logic left the result open: the releasing
            // arrival, or a WaitMode that is neither FirstEntry nor AllArrive.
            canEnter ??= await base.CanEnterAsync(args).ConfigureAwait(false);
            Flow.Logger.LogMessage($"CanEnter={canEnter}，WaitMode={WaitMode}，TransitionCount={_transitionCount}", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            return canEnter.GetValueOrDefault();
        }

        /// <summary>
        /// 异步进入活动
        /// </summary>
        public override async Task EnterAsync(ProcessflowEventArgs e)
        {
            // Blocks until CanEnterAsync has released the semaphore, with one release per round.
            // The instance token is used, with the flow's token as fallback; cancelling it makes
            // WaitAsync throw OperationCanceledException.
            await _semaphore.WaitAsync(Flow.Instance?.CancellationTokenSource?.Token ?? Flow.CancellationTokenSource.Token).ConfigureAwait(false);

            // The join record is created already finished and auto-finished, with equal start and
            // finish times.
            flowItem = new FlowItem()
            {
                StartTime = DateTime.Now,
                FinishTime = DateTime.Now,
                TaskStat = FlowItemStatus.图元运行结束,
                AutoFinish = 1,
                EnableCalculate = 1,
                LevelCode = e.LevelCode,
                KeyInfo = e.LevelKey ?? "",
                KeyLabel = e.LevelLabel ?? "",
                TaskName = Name
            };

            Flow.AddTask(new FlowItem[] { flowItem }, this);
            Flow.CurrentTaskId = flowItem.TaskID;
            Flow.Logger.LogMessage($"Enter，TaskID={flowItem.TaskID}", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            await base.EnterAsync(e).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步由运行状态变为离开状态。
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
        /// Builds the prefix "{parent}-{key}:" and returns the distinct level codes of the same
        /// length that start with it. It skips terminated nodes and only looks at items from the
        /// newest "系统" record onward.
        /// </summary>
        public override string[] AllSubflowCode(string currentLevel)
        {
            var parentLevel = ParallelHelper.GetParentLevel(currentLevel!);
            var currentKey = ParallelHelper.GetCurrentKey(currentLevel!);
            parentLevel = string.Format("{0}-{1}:", parentLevel, currentKey);
            var instanceFlowItem = ((BusinessProcessflow)Owner!).Instance.FlowItems;
            var systemRecords = instanceFlowItem.OrderByDescending((FlowItem t) => t.TaskID).Where((FlowItem t) => t.PartName == "系统");
            int start = 0;
            // Without any "系统" record, start stays 0 and every item is considered.
            if (systemRecords.Count() > 0)
            {
                start = systemRecords.ElementAt(0).TaskID;
            }
            var levels = (from t in instanceFlowItem
                          where t.TaskID >= start && t.TaskStat != FlowItemStatus.节点终止 && t.LevelCode != null && t.LevelCode.Length == currentLevel.Length && SafeSubstring(t.LevelCode, 0, parentLevel.Length) == parentLevel
                          select t.LevelCode).Distinct();
            var result = levels.ToArray();
            Flow.Logger.LogMessage($"CurrentLevel={currentLevel}，ParentLevel={parentLevel}，CurrentKey={currentKey}，Subflows={string.Join(",", result)}", Name, Microsoft.Extensions.Logging.LogLevel.Information);
            return result;
        }

        public override DictionaryEntry GetParentInfo(string currentLevel)
        {
            var parentLevelCode = ParallelHelper.GetParentLevel(currentLevel);
            // Takes the newest FlowTrack item at the parent level; First throws when no such item
            // exists.
            var item = (((BusinessProcessflow)Owner!).DataItems.FlowTrack as List<FlowItem>)!.OrderByDescending((t) => t.TaskID).Where((FlowItem t) => t.LevelCode == parentLevelCode).First();
            return new(item.KeyInfo ?? "", item.KeyLabel ?? "");
        }

        /// <summary>
        /// Cuts the string to at most maxLength characters from its start; shorter or null strings
        /// are returned unchanged.
        /// </summary>
        private string SafeSubstring(string str, int startIndex, int maxLength)
        {
            if (str?.Length > maxLength)
            {
                return str[..maxLength];
            }
            return str;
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

        [Design("扩展属性", "步骤扩展属性"), DataMember, Category("基本信息")]
        public BusinessPropertyCollection ExtendedProperty { get; set; } = new BusinessPropertyCollection();

        /// <summary>
        /// 前置步骤数量
        /// </summary>
        private int? _transitionCount = 0;
        /// <summary>
        /// Starts at zero so that EnterAsync blocks until CanEnterAsync releases it.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(0);

        /// <summary>
        /// 当前任务信息
        /// </summary>
        private FlowItem? flowItem;

        /// <summary>
        /// Arrival counter shared by concurrent branches. It is changed only through Interlocked
        /// and reset to 0 after each round.
        /// </summary>
        private volatile int _canEnter = 0;
    }
}
