/*
 * Extends the kernel process flow with business bookkeeping over a FlowInstance held in DataItems.
 * The constructor forwards the enter, execute and exit events of each activity present at
 * construction to flow-level async events. RunAsync runs one activity and then marks the current
 * FlowItem completed, AddTask appends step items with fresh task IDs and a shared sequence number,
 * and FinishFlow closes the instance. Loggers, metrics and the service provider are resolved
 * lazily from DataItems["IServiceProvider"], so that entry must exist before Logger, TraceLogger
 * or Metrics is read. CurrentTaskId selects the FlowItem that RunAsync, CheckError and FinishFlow
 * treat as current.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using SYC.Flow.Kernel.Interface;
using TALDAREN.Plugin.MesSuite.Abstractions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    public class BusinessProcessflow : Processflow
    {
        #region Fileds
        /// <summary>
        /// Counter bumped by each ResetEventAsync call; only the call that moves it from 0 to 1
        /// runs the reset handlers, and nothing in this class decrements it, so later calls return
        /// false.
        /// </summary>
        private volatile int _resetEvent = 0;
        /// <summary>
        /// Working copy of Instance.FlowItemNewSeq; AddTask reloads it from the instance on every
        /// call, so the instance value is what persists.
        /// </summary>
        private int _maxSequence = 0; //流程步骤实例最大序号
        private IFlowLogger _logger;
        private IFlowLogger _traceLogger;
        /// <summary>
        /// Static, so the first ILmesMetrics resolved by any BusinessProcessflow is reused by every
        /// other instance, whatever its own service provider.
        /// </summary>
        private static ILmesMetrics _metrics;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Cache for CurrentTask, refreshed whenever its TaskID no longer equals CurrentTaskId.
        /// </summary>
        private FlowItem currentTask;
        /// <summary>
        /// Raw category suffix; CategoryName and TraceLogger prefix it differently, and
        /// GetCategoryName returns it unchanged.
        /// </summary>
        private string _categoryName;
        #endregion

        #region Properties
        public IFlowLogger Logger
        {
            get
            {
                // Created on first read from the ILoggerFactory in ServiceProvider with the
                // prefixed CategoryName, and handed to the base flow so kernel and business code
                // log through the same logger.
                if (_logger == null)
                {
                    ILogger ilogger = this.ServiceProvider.GetService<ILoggerFactory>().CreateLogger(CategoryName);
                    _logger = new FlowLogger(ilogger, CategoryName, this);
                    base.Logger = _logger;
                }

                return _logger;
            }

            set
            {
                // A value is accepted only while no logger exists yet, including one already
                // created lazily by the getter; after that the setter only re-syncs base.Logger
                // with the existing logger.
                if (_logger == null)
                {
                    _logger = value;
                }

                base.Logger = _logger;
            }
        }

        public IFlowLogger TraceLogger
        {
            get
            {
                if (_traceLogger == null)
                {
                    // Uses the raw _categoryName, not CategoryName: "Weld" gives
                    // "TALDAREN.Plugin.TraceLogger.Weld", and a null suffix gives
                    // "TALDAREN.Plugin.TraceLogger." with a trailing dot.
                    string categoryName = "TALDAREN.Plugin.TraceLogger." + _categoryName;
                    var ilogger = this.ServiceProvider.GetService<ILoggerFactory>().CreateLogger(categoryName);
                    _traceLogger = new FlowLogger(ilogger, categoryName, this);
                }

                return _traceLogger;
            }

            set
            {
                // As with Logger, the setter takes effect only before a trace logger exists;
                // unlike Logger it leaves base.Logger alone.
                if (_traceLogger == null)
                {
                    _traceLogger = value;
                }
            }
        }

        public ILmesMetrics Metrics
        {
            get
            {
                if (_metrics == null)
                {
                    _metrics = this.ServiceProvider.GetService<ILmesMetrics>();
                }

                return _metrics;
            }
        }

        public IServiceProvider ServiceProvider
        {
            // Null when the entry is missing or is not an IServiceProvider; the lazy Logger,
            // TraceLogger and Metrics getters then throw when they call GetService on it.
            get { return DataItems["IServiceProvider"] as IServiceProvider; }
        }

        public IProcessflowBuilder ProcessflowBuilder { get; }

        #endregion


        #region Constructors
        public BusinessProcessflow(IProcessflowBuilder wb) : base(wb)
        {
            ProcessflowBuilder = wb;
            // Re-raises activity events through the flow-level OnEnterAsync, OnExecuteAsync and
            // OnExitAsync events; each activity value must be an Activity or the cast throws.
            foreach (var row in this.activities)
            {
                ((Activity)row.Value).OnEnterAsync += Row_OnEnterAsync;
                ((Activity)row.Value).OnExecuteAsync += Row_OnExecuteAsync;
                ((Activity)row.Value).OnExitAsync += Row_OnExitAsync;
            }
        }
        #endregion


        #region Processflion members
        /// <summary>
        /// 案号,用唯一标识符做流程的实例ID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string CaseId
        {
            get;
            set;
        }

        public FlowInstance Instance
        {
            get
            {
                // The cast throws if DataItems.FlowInstance holds something other than a
                // FlowInstance.
                return (FlowInstance)this.DataItems.FlowInstance;
            }
        }

        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                // When the entry is absent, each read returns a new source that is not stored in
                // DataItems.
                return (this.DataItems["CancellationTokenSource"] as CancellationTokenSource) ?? new CancellationTokenSource();
            }
        }

        public FlowItem CurrentTask
        {
            get
            {
                if (this.Instance != null)
                {
                    // Re-queries only when the cached item is missing or belongs to another task
                    // ID, so changing CurrentTaskId is enough to move CurrentTask.
                    if (currentTask == null || currentTask.TaskID != this.CurrentTaskId)
                    {
                        // Single throws when no FlowItem, or more than one, carries CurrentTaskId,
                        // so task IDs must be unique within the instance.
                        currentTask = Instance.FlowItems.Where(t => t.TaskID == this.CurrentTaskId).Single();
                    }

                    return currentTask;
                }

                return null;
            }
        }


        [DataMember]
        public int CurrentTaskId { get; set; }

        [DataMember]
        public string CurrentTaskName { get; set; }

        public string CategoryName
        {
            get
            {
                // Example: a suffix of "Weld" gives "TALDAREN.Plugin.Processflow.Weld"; a null,
                // empty or blank suffix gives "TALDAREN.Plugin.Processflow".
                return !string.IsNullOrWhiteSpace(_categoryName) ? "TALDAREN.Plugin.Processflow." + _categoryName : "TALDAREN.Plugin.Processflow";
            }

            set
            {
                _categoryName = value;
            }
        }
        public string GetCategoryName()
        {
            return _categoryName;
        }

        /// <summary>
        /// 更新当前流程实例任务完成状态
        /// 注意：如果任务需要暂停，请修改为相应的状态
        /// </summary>
        protected void UpdateCurrentTask()
        {
            // Setting FinishTime also recomputes the item's ElapsedMilliseconds from its
            // StartTime.
            CurrentTask.FinishTime = DateTime.Now;
            CurrentTask.TaskStat = FlowItemStatus.Completed;
        }
        #endregion

        public Task<string> RunAsync(string currentActivity)
        {
            return RunAsync(currentActivity, null);
        }

        public async Task<string> RunAsync(string currentActivity, ProcessflowEventArgs args)
        {
            var sCurrentActivity = "";
            // An unknown activity name skips the kernel run and returns an empty string, but
            // UpdateCurrentTask below still runs.
            if (this[currentActivity] != null)
            {
                sCurrentActivity = await base.Run(currentActivity, args).ConfigureAwait(false);
                // Only an empty result from the kernel run is passed to CheckError, which decides
                // whether to log a warning.
                if (string.IsNullOrEmpty(sCurrentActivity))
                {
                    CheckError(currentActivity, sCurrentActivity);
                }
            }
            // Marks the current FlowItem completed even when the activity was not found; this
            // needs Instance set and CurrentTaskId matching exactly one item.
            UpdateCurrentTask();

            return sCurrentActivity;
        }

        /// <summary>
        /// 判断当前活动后面是否存在迁移条件，如果没有存在迁移条件，可能是因为没有满足条件的条件判断表达式，记录警告
        /// </summary>
        /// <param name="currentActivity"></param>
        /// <param name="sCurrentActivity"></param>
        private void CheckError(string currentActivity, string sCurrentActivity)
        {
            // Successors come back as a Hashtable keyed by activity; with none, the method logs
            // nothing.
            if (this.NextActivity((Activity)this[currentActivity]).Count > 0)
            {
                var nextActivity = this.NextActivity((Activity)this[currentActivity]);
                foreach (DictionaryEntry a in nextActivity)
                {
                    // Any successor with an Or join, or any ParallelEnd successor, ends the check
                    // without a warning.
                    if (((Activity)a.Key).JoinType == TransitionJoinType.Or)
                    {
                        return;
                    }
                    if (a.Key is ParallelEnd)
                    {
                        return;
                    }
                }
                // Warns only when no FlowItem sharing the current task's TaskSeq is still below
                // Completed; CheckError runs before UpdateCurrentTask, so the current item itself
                // counts here while it is below Completed.
                if (nextActivity != null && nextActivity.Count > 0)
                {
                    //如果节点在实例表没有，此处也会报错
                    if (!(Instance.FlowItems.Where(t => t.TaskSeq == CurrentTask.TaskSeq && t.TaskStat < FlowItemStatus.Completed).Count() > 0))
                    {
                        Logger.LogWarning("没有任何迁移条件成立！");
                    }
                }
            }


        }

        internal void AddTransition(ChoiceTransition backwardTransition)
        {
            // Appends to the base flow's transition list; internal, so only this assembly can add
            // such transitions.
            transitions.Add(backwardTransition);
        }

        /// <summary>
        /// 业务流程结束,复位流程定义文件
        /// </summary>
        public void FinishFlow()
        {
            // ??= keeps an EndTime already set, and the first assignment also fills
            // ElapsedMilliseconds from StartTime.
            Instance.EndTime ??= DateTime.Now;
            Instance.FlowTag = ProcessflowStatus.Finished;
            //流程结束，自动结束步骤未完成实例
            foreach (FlowItem item in Instance.FlowItems.Where(t => t.AutoFinish == 0 && t.TaskStat < FlowItemStatus.Completed && t.TaskID != this.CurrentTaskId && t.EnableCalculate == 1))
            {
                // Reached only for items not yet auto-finished, below Completed, counted for
                // duration (EnableCalculate 1) and other than the current task, which is left
                // untouched here.
                item.AutoFinish = 1;
                item.TaskStat = FlowItemStatus.ForceFinish;
                item.FinishTime = DateTime.Now;
            }
            //清理流程实例数据
            RemoveExtAttributes();
        }


        public void RemoveExtAttributes()
        {
            try
            {
                // Any exception while removing is logged as Critical and not rethrown, so
                // FinishFlow still returns normally.
                Instance.ExtAttributes.RemoveAll((x) => { return x.RemoveOnFinished; });
                foreach (FlowItem item in Instance.FlowItems)
                {
                    item.ItemExtAttributes.RemoveAll((x) => { return x.RemoveOnFinished; });
                }
            }
            catch (Exception ex)
            {
                Logger.LogExceptionMessage(ex, null, LogLevel.Critical);
            }
        }

        /// <summary>
        /// 添加实例节点，此操作需要注意，TaskSeq的设置
        /// </summary>
        public void AddTask(FlowItem[] rows, Activity sender)
        {
            // Example: with FlowItemNewSeq 5, FlowItemNewTask 12 and two rows, both rows get
            // TaskSeq 6 and TaskIDs 13 and 14, and the instance ends with FlowItemNewSeq 6 and
            // FlowItemNewTask 14.
            _maxSequence = this.Instance.FlowItemNewSeq;
            // .Value throws when FlowItemNewTask is null, so the instance must carry a task
            // counter before the first AddTask.
            int taskID = this.Instance.FlowItemNewTask.Value;
            int currentId = CurrentTaskId;
            _maxSequence++;
            foreach (var item in rows)
            {
                item.ProcID = CaseId;
                // Rows without an explicit CorTaskID are linked to the task that was current when
                // AddTask began.
                if (!item.CorTaskID.HasValue)
                {
                    item.CorTaskID = currentId;
                }
                ++taskID;
                item.TaskID = taskID;
                item.TaskSeq = _maxSequence;
                item.StartTime = DateTime.Now;
                this.Instance.FlowItems.Add(item);
                // After the loop CurrentActi holds the name of the last row added.
                this.Instance.CurrentActi = item.TaskName;
                
                FlowItemEventArgs args = new FlowItemEventArgs();
                args.FlowItemRow = item;
                // TaskAdded handlers run once per row, after the row is in FlowItems but before
                // the instance counters below are written back.
                OnTaskAdded(sender, args);
            }
            this.Instance.FlowItemNewSeq = _maxSequence;
            this.Instance.FlowItemNewTask = taskID;


        }
        #region Event members

        public event FlowEventHandler OnEnterAsync;

        public event FlowEventHandler OnExitAsync;

        public event FlowEventHandler OnExecuteAsync;

        public event Func<bool, Task<bool>> OnResetEventAsync;

        public event EventHandler TaskAdded;

        public event EventHandler TaskUpdated;

        public event EventHandler TaskDeleted;

        /// <summary>
        /// 流程重置事件，会触发该事件绑定的事件函数
        /// </summary>
        /// <param name="needTagChange">是不是修改之前流程的完成标识位1</param>
        public async Task<bool> ResetEventAsync(bool needTagChange = false, string currentActivity = null)
        {
            // Interlocked makes the increment and read atomic, so two concurrent callers cannot
            // both get 1.
            var tid = Interlocked.Increment(ref _resetEvent);
            if (tid == 1)
            {
                Logger.LogMessage($"NeedTagChange={needTagChange}", currentActivity);

                if (OnResetEventAsync != null)
                {
                    List<Task> tasks = new List<Task>();

                    // Handlers are started one after another and then awaited together; each must
                    // return a Task for the cast, and their bool results are discarded.
                    foreach (var fun in OnResetEventAsync.GetInvocationList())
                    {
                        var task = (Task)fun.DynamicInvoke(needTagChange);
                        tasks.Add(task);
                    }

                    await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
                }
            }

            // Tells the caller whether this call was the one that ran the handlers.
            return tid == 1;
        }

        /// <summary>
        /// Fans an activity's enter event out to every OnEnterAsync handler; with none, WhenAll
        /// over an empty array completes at once, and DynamicInvoke wraps a handler's synchronous
        /// exception in TargetInvocationException.
        /// </summary>
        private Task Row_OnEnterAsync(object sender, EventArgs e)
        {
            List<Task> tasks = new List<Task>();
            if (OnEnterAsync != null)
            {
                foreach (var fun in OnEnterAsync.GetInvocationList())
                {
                    var task = (Task)fun.DynamicInvoke(sender, e);
                    tasks.Add(task);
                }
            }

            return Task.WhenAll(tasks.ToArray());
        }

        /// <summary>
        /// Same fan-out as Row_OnEnterAsync, for exit events and OnExitAsync handlers.
        /// </summary>
        private Task Row_OnExitAsync(object sender, EventArgs e)
        {
            List<Task> tasks = new List<Task>();
            if (OnExitAsync != null)
            {
                foreach (var fun in OnExitAsync.GetInvocationList())
                {
                    var task = (Task)fun.DynamicInvoke(sender, e);
                    tasks.Add(task);
                }
            }

            return Task.WhenAll(tasks.ToArray());
        }

        /// <summary>
        /// Same fan-out as Row_OnEnterAsync, for execute events and OnExecuteAsync handlers.
        /// </summary>
        private Task Row_OnExecuteAsync(object sender, EventArgs e)
        {
            List<Task> tasks = new List<Task>();
            if (OnExecuteAsync != null)
            {
                foreach (var fun in OnExecuteAsync.GetInvocationList())
                {
                    var task = (Task)fun.DynamicInvoke(sender, e);
                    tasks.Add(task);
                }

            }

            return Task.WhenAll(tasks.ToArray());
        }

        /// <summary>
        /// Raised synchronously by AddTask; the begin and end messages are logged only when a
        /// handler is attached.
        /// </summary>
        public void OnTaskAdded(object sender, EventArgs e)
        {
            if (TaskAdded != null)
            {
                Logger.LogMessage("TaskAdded Event Begin ");
                TaskAdded(sender, e);
                Logger.LogMessage("TaskAdded Event End ");
            }
        }

        /// <summary>
        /// Public raiser like OnTaskAdded; this class never calls it itself, so callers report
        /// updates through it.
        /// </summary>
        public void OnTaskUpdated(object sender, EventArgs e)
        {
            if (TaskUpdated != null)
            {
                Logger.LogMessage("TaskUpdated Event Begin ");
                TaskUpdated(sender, e);
                Logger.LogMessage("TaskUpdated Event End ");
            }
        }

        /// <summary>
        /// Public raiser like OnTaskAdded; this class never calls it itself, so callers report
        /// deletions through it.
        /// </summary>
        public void OnTaskDeleted(object sender, EventArgs e)
        {
            if (TaskDeleted != null)
            {
                Logger.LogMessage("TaskDeleted Event Begin ");
                TaskDeleted(sender, e);

                Logger.LogMessage("TaskDeleted Event End ");
            }
        }


        #endregion

        #region methods
        /// <summary>
        /// The result is keyed by adjacent activity, which is how CheckError reads it.
        /// </summary>
        public Hashtable NextActivity(Activity row)
        {
            return this.GetAdjacentActivities(row, AdjacentDirector.Foward);
        }

        public Hashtable LastActivitie(IActivityRow row)
        {
            return this.GetAdjacentActivities(row, AdjacentDirector.Back);
        }

        #endregion
    }
}
