/*
 * Gives every configurable flow step a common lifecycle. EnterAsync records a FlowItem for the
 * step in the owning BusinessProcessflow. ExecuteAsync optionally delays, then runs the
 * overridable ProcessAsync unless the step is disabled, then optionally publishes events and
 * writes extended properties into the flow context. ExitAsync closes the item, logs the elapsed
 * time and drives the instance stopwatch. Failures go through ExceptionHandling, which marks the
 * instance Disabled and counts errors per process name in the shared static FlowExceptions. The
 * remaining helpers resolve context keys, nested values and loose boolean or substring input for
 * subclasses.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using TALDAREN.Plugin.MesSuite.Abstractions;
using TALDAREN.Plugin.MesSuite.Abstractions.Events;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using KissUtil.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Volo.Abp;
using Volo.Abp.EventBus.Local;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    /// <summary>
    /// 业务节点活动
    /// </summary>
    [Serializable]
    [Design("业务步骤", "基本的业务步骤", Sort = 0)]
    [Category("通用步骤")]
    public class BusinessActivity : Activity
    {
        /// <summary>
        /// Per-activity record of the current pass, replaced on every EnterAsync; ExitAsync and
        /// PrintConsumption read its start and finish times.
        /// </summary>
        protected FlowItem dq;
        [Design("执行延时", "Execute延时执行时间（单位：毫秒）", Sort = 21)]
        [Category("基本信息")]
        [DataMember]
        public virtual int TaskDelay { get; set; }
        [Design("屏蔽业务", "屏蔽步骤中的业务代码 ProcessAsync()，将跳过业务继续处理", Sort = 23)]
        [Category("基本信息")]
        [DataMember]
        public virtual bool IsDisabled { get; set; } = false;
        [Design("发布流程事件", "是否发布流程事件", Visible = false, Sort = 22)]
        [Category("基本信息")]
        [DataMember]
        public virtual bool PublishFlowEvent { get; set; }

        [Design("发布输送事件", "是否发布输送事件", Visible = false, Sort = 24)]
        [Category("基本信息")]
        [DataMember]
        public virtual bool PublishDeliveryEvent { get; set; }
        [Design("计时类型", "计时类型", Visible = false, Sort = 26)]
        [Category("基本信息")]
        [DataMember]
        public virtual StopwatchType StopwatchType { get; set; }
        /// <summary>
        /// 是否输出耗时消息
        /// </summary>
        [Design("是否打印执行耗时", "是否打印执行耗时", Visible = false, Sort = 25)]
        [Category("基本信息")]
        [DataMember]
        public virtual bool IsPrintConsumption { get; set; } = true;

        /// <summary>
        /// Not marked DataMember, unlike the designer properties around it.
        /// </summary>
        public virtual List<FlowItemKey> FlowItemKeys { get; } = new List<FlowItemKey>();

        [Design("扩展属性", "步骤扩展属性", Sort = 26)]
        [Category("基本信息")]
        [DataMember]
        public virtual BusinessPropertyCollection ExtendedProperty { get; set; } = new BusinessPropertyCollection();

        /// <summary>
        /// Threshold in milliseconds; PrintConsumption only compares against it to add a warning,
        /// and nothing is cancelled.
        /// </summary>
        public virtual int TimeOut { get; set; } = 500;
        /// <summary>
        /// When false, EnterAsync still builds a FlowItem but does not fill it or register it with
        /// the flow.
        /// </summary>
        public virtual bool NewFlowItem { get; set; } = true;
        public virtual bool EventSynchronous { get; set; } = false;

        [BrowsableAttribute(false)]
        [XmlIgnoreAttribute()]
        [JsonIgnoreAttribute]
        public virtual BusinessProcessflow Flow => (BusinessProcessflow)Owner;


        public BusinessActivity()
        { }
        /// <summary>
        /// Static, so it is resolved once from the first flow's service provider and then shared by
        /// all activities of every flow.
        /// </summary>
        protected static ILmesMetrics Metrics;
        /// <summary>
        /// 任务逻辑
        /// </summary>
        /// <param name="e">上下文参数</param>
        /// <returns></returns>
        public override Task EnterAsync(ProcessflowEventArgs e)
        {
            if (Metrics == null)
            {
                Metrics = Flow.ServiceProvider.GetService<ILmesMetrics>();
            }
            // The parent's CurrentTask is read below before this step's item replaces it, so key
            // info can be inherited from the previous step.
            Flow.CurrentTaskName = Name;
            dq = new FlowItem();
            dq.StartTime = DateTime.Now;
            if (NewFlowItem)
            {
                dq.AutoFinish = 0;
                dq.TaskName = Name;
                dq.Alias = this.Alias;
                dq.LevelCode = e.LevelCode;
                dq.EnableCalculate = 1;
                FlowItem curObj = Flow.CurrentTask;
                string keyInfo = (curObj.KeyInfo == null) ? "" : curObj.KeyInfo;
                string keyLabel = (curObj.KeyLabel == null) ? "" : curObj.KeyLabel;
                // Level key and label from the event args take priority; otherwise the previous
                // task's values are inherited, with null turned into empty strings.
                dq.KeyInfo = (e.LevelKey == null) ? keyInfo : e.LevelKey;
                dq.KeyLabel = (e.LevelLabel == null) ? keyLabel : e.LevelLabel;
                this.Flow.AddTask(new FlowItem[] { dq }, this);
            }
            this.Flow.CurrentTaskId = dq.TaskID;
            this.Flow.Logger.LogMessage($"Enter，TaskID={dq.TaskID}", this.Name, LogLevel.Information);
            return base.EnterAsync(e);
        }

        public override async Task ExecuteAsync(ProcessflowEventArgs args)
        {
            if (this.TaskDelay > 0)//Execute 延时执行
            {
                try
                {
                    // The delay observes the flow's cancellation token, so cancelling the flow
                    // during the delay logs the exception and rethrows it.
                    await Task.Delay(TimeSpan.FromMilliseconds(this.TaskDelay), Flow.CancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Flow.Logger.LogExceptionMessage(ex, Name, LogLevel.Critical);
                    throw;
                }
            }
            //特定情况下需要屏蔽业务处理  工艺流动态屏蔽
            bool? flowIsDisabled = null;
            // Lets the flow context switch a step off at run time via the key
            // "<Name>_IsActivityDisabled"; only text that bool.TryParse accepts counts, so "True"
            // disables but "1" does not.
            if (bool.TryParse(args.DataItems[Name + "_IsActivityDisabled"]?.ToString(), out bool b))
            {
                flowIsDisabled = b;
            }
            if (IsDisabled == false && flowIsDisabled != true)
            {
                try
                {
                    await this.ProcessAsync(args).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Flow.Logger.LogExceptionMessage(ex, Name, LogLevel.Critical);
                    //累计异常
                    FlowExceptions.AddOrUpdate(Flow.Instance.ProcName, 1,
                        (k, v) =>
                        {                           
                            return (v + 1) % 10;//从0 开始计数
                        });
                    // Wraps the failure with code "ProcessAsync" so that ExceptionHandling
                    // recognises it and does not log or count it a second time.
                    throw new BusinessException(code: "ProcessAsync", message: ex.Message, details: null, innerException: null, logLevel: LogLevel.Warning);
                }
            }
            var eventBus = Flow.ServiceProvider.GetService<ILocalEventBus>();
            var flowItems = new FlowItemCollection();
            // 将流程上下文传递到FlowItemCollection集合中
            if (this.PublishFlowEvent || this.PublishDeliveryEvent)
            {
                // Copies a snapshot of the context so event handlers get their own collection
                // rather than the live DataItems.
                foreach (var item in Flow.DataItems.ToList())
                {
                    flowItems.Add(item.Key, item.Value);
                }
            }
            if (this.PublishFlowEvent)
            {
                Flow.Logger.LogMessage($"发布流程事件 EventSynchronous={EventSynchronous} --Begin", Name, LogLevel.Information);
                if (EventSynchronous)
                {
                    await eventBus.PublishAsync(new ProcessFlowEto(Name, flowItems)).ConfigureAwait(false);
                }
                else
                {
                     // The task is not awaited here, so execution continues before handlers
                     // finish.
                     eventBus.PublishAsync(new ProcessFlowEto(Name, flowItems));
                }
                    Flow.Logger.LogMessage($"发布流程事件 EventSynchronous={EventSynchronous} --end", Name, LogLevel.Information);
            }
            if (this.PublishDeliveryEvent)
            {
                // Delivery events are always published this way, whatever EventSynchronous is set
                // to.
                eventBus.PublishAsync(new ProductDeliveryEto(Name, flowItems));
            }
            // Runs after the events are published, so the values written here are not in the
            // published snapshot.
            foreach (var bp in this.ExtendedProperty)
            {
                if (bp.WriteIntoDataItems == false) continue;
                // Example: a property named "Speed" with no FlowItemKey is stored under
                // "Speed_Value".
                var key = string.IsNullOrWhiteSpace(bp.FlowItemKey) ? bp.Name : bp.FlowItemKey;
                Flow.DataItems[ToFlowItemKey(key)] = bp.Value;
            }

            await base.ExecuteAsync(args).ConfigureAwait(false);
        }
        public virtual Task ProcessAsync(ProcessflowEventArgs e)
        {
            return Task.CompletedTask;
        }

        public override async Task ExitAsync(ProcessflowEventArgs args)
        {
            // dq is null only if EnterAsync never ran for this instance.
            if (dq != null)
            {
                dq.FinishTime = DateTime.Now;
                dq.TaskStat = FlowItemStatus.Finished;
            }
            await base.ExitAsync(args).ConfigureAwait(false);
            PrintConsumption();

            // The four StopwatchType cases are mutually exclusive; Start, Reset and Restart create
            // the instance stopwatch on demand, while Stop leaves a missing one alone.
            if (StopwatchType == StopwatchType.Start)
            {
                Flow.Instance.Stopwatch ??= new Stopwatch();
                Flow.Instance.Stopwatch.Start();
            }
            if (StopwatchType == StopwatchType.Reset)
            {
                Flow.Instance.Stopwatch ??= new Stopwatch();
                Flow.Instance.Stopwatch.Reset();
            }
            if (StopwatchType == StopwatchType.Restart)
            {
                Flow.Instance.Stopwatch ??= new Stopwatch();
                Flow.Instance.Stopwatch.Restart();
            }
            if (StopwatchType == StopwatchType.Stop)
            {
                Flow.Instance.Stopwatch?.Stop();
            }
        }

        protected virtual void PrintConsumption()
        {
            //记录当前活动的消耗时间
            var start = dq?.StartTime ?? DateTime.Now;
            var end = dq?.FinishTime ?? DateTime.Now;
            var ms = (end - start).TotalMilliseconds;
            if (this.IsPrintConsumption)
            {
                // Example: StartTime 10:00:00.000 and FinishTime 10:00:00.620 give ms = 620, which
                // is at least the default TimeOut of 500, so the timeout note is appended.
                Flow.Logger.LogMessage($"Exit，耗时={ms}毫秒{(ms >= TimeOut ? $"，超时>={TimeOut}毫秒" : "")}", this.Name, LogLevel.Information);
            }
        }

        public override Task<bool> CanEnterAsync(ProcessflowEventArgs args)
        {
            // Refuses entry if either the flow or the instance has been cancelled, or the instance
            // status is ordered after Running.
            if (Flow.CancellationTokenSource?.Token.IsCancellationRequested == true)
            {
                Flow.Logger.LogWarningMessage("流程已取消", Name, LogLevel.Warning);
                return Task.FromResult(false);
            }
            if (Flow.Instance.CancellationTokenSource?.Token.IsCancellationRequested == true)
            {
                Flow.Logger.LogMessage("流程实例已取消", Name, LogLevel.Information);
                return Task.FromResult(false);
            }
            if (Flow.Instance.FlowTag > ProcessflowStatus.Running)
            {
                return Task.FromResult(false);
            }
            return base.CanEnterAsync(args);
        }

        public override ValidateObject Validate(ProcessflowBuilder builder)
        {
            // Both Name and Alias are required; a failure is returned in the ValidateObject
            // instead of being thrown.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Alias))
            {
                string error = $"流程环节没有设置Name或者Alias";
                System.Diagnostics.Trace.WriteLine(error);
                var vo = new ValidateObject(this);
                vo.Error = new Exception(error);
                return vo;
            }

            return base.Validate(builder);
        }

        protected virtual async Task RunFlowAsync(string name)
        {
            try
            {
                // Starts the named flow only while the instance status is at most Running; any
                // exception is routed to ExceptionHandling instead of propagating.
                if (Flow.Instance.FlowTag <= ProcessflowStatus.Running)
                {
                    await Flow.RunAsync(name).ConfigureAwait(false);
                }
                
            }
            catch (Exception ex)
            {
                ExceptionHandling(ex);
            }
        }
        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="e"></param>
        protected virtual void ExceptionHandling(Exception e)
        {
            
            // ProcessAsync failures were already logged and counted in ExecuteAsync, so here only
            // the instance is disabled and reset.
            if (e is BusinessException be && be.Code == nameof(ProcessAsync))
            {
                this.Flow.Instance.FlowTag = ProcessflowStatus.Disabled;
                this.Flow.ResetEventAsync(false, Name);
                return;
            }
            var ex = e.GetBaseException();
            // Cancellations are logged as errors but not counted in FlowExceptions; every other
            // exception is counted and logged as critical on its base exception.
            if (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                Flow.Logger.LogErrorMessage(e.Message, null, LogLevel.Error);
            }
            else
            {
                //累计异常
                FlowExceptions.AddOrUpdate(this.Flow.Instance.ProcName, 1,
                    (k, v) =>
                    {
                        return (v + 1) % 10;//从0 开始计数
                    });
                this.Flow.Logger.LogExceptionMessage(ex, null, LogLevel.Critical);
            }
            // Every path ends with the instance Disabled and a reset call with false; the reset
            // task is not awaited.
            Flow.Instance.FlowTag = ProcessflowStatus.Disabled;
            this.Flow.ResetEventAsync(false, Name);
        }
        /// <summary>
        /// 生成默认的流程键，以"_Value"结尾
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        public string ToFlowItemKey(string key)
        {
            // Example: "Speed" becomes "Speed_Value", "Speed_Value" is left unchanged, and null or
            // blank keys are returned as they are.
            if (!string.IsNullOrWhiteSpace(key) && !key.EndsWith("_Value"))
            {
                key += "_Value";
            }
            return key;
        }
        /// <summary>
        /// 获取工艺流环境变量中的值
        /// </summary>
        /// <param name="flowItemKey"></param>
        /// <returns></returns>
        protected virtual object GetFlowItemValue(string flowItemKey)
        {
            if (string.IsNullOrWhiteSpace(flowItemKey))
            {
                return null;
            }
            //直接从流程上下文中查找对应值
            var value = this.Flow?.DataItems[flowItemKey];
            if (value != null)
            {
                return value;
            }
            //如果无法命中，则尝试查找*_Value,并支持嵌套(目标类型需要支持嵌套和数组格式)，如：aa_bb_Value.aa.bb.cc[0]
            var keys = flowItemKey.Split('.');
            string key = keys.Length > 0 ? keys[0] : string.Empty;
            if(string.IsNullOrWhiteSpace(key))//没有根节点
            {
                return null;
            }
            int? idx = null;
            //查找元素索引
            if (key.Contains('['))
            {
                var startIndex = key.IndexOf('[');
                var endIndex = key.IndexOf(']');
                // The index is taken only when digits sit between the first '[' and ']'; otherwise
                // the bracket text stays part of the root key.
                if (endIndex > startIndex + 1 && int.TryParse(key.Substring(startIndex + 1, endIndex - startIndex - 1), out int index))
                {
                    idx = index;
                    key = key.Substring(0, startIndex);
                }
            }
            // Equivalent to every segment after the root.
            var dataKeys = keys.Skip(1).Take(keys.Length - 1).ToArray();
            value = Flow.DataItems[key];
            if (value != null)
            {               
                if (dataKeys.Any() || idx != null)
                {
                    try
                    {
                        value = RecursivePropertyAccessor.GetPropertyValue(value, dataKeys, idx);
                    }
                    catch (Exception ex)
                    {
                        Flow.Logger.LogErrorMessage("获取流程上下文异常：" + ex.Message, Name, LogLevel.Error);
                        value = null;
                    }
                }
            }
            return value;
        }

        protected virtual object GetPropertyValue(object appData, string propertyName)
        {
            // Example: "Order.Code" reads DataItems["Order"] when appData is null and then its
            // Code property; segments after the second are ignored.
            var props = propertyName.Split('.');
            var sourceType = props.Length > 0 ? props[0] : string.Empty;
            var propKey = props.Length > 1 ? props[1] : string.Empty;

            appData ??= Flow.DataItems[sourceType];
            // A name with no dot returns the source object itself.
            if (string.IsNullOrEmpty(propKey))
            {
                return appData;
            }
            return appData?.GetType().InvokeMember(propKey,
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        appData,
                        null);
        }


        /// <summary>
        /// Example: "1" or " true " gives true, "0" or "False" gives false, and null, empty or any
        /// other text gives null.
        /// </summary>
        protected virtual bool? ToBoolOrNull(object input)
        {
            string value = input?.ToString()?.Trim() ?? string.Empty;
            switch (value)
            {
                case "1": return true;
                case "0": return false;
                default: 
                    if (!bool.TryParse(value, out bool result))
                    {
                        return null;
                    }
                    return result;
            }
        }

        protected virtual string SafeSubstring(string str, int startIndex, int maxLength)
        {
            // Example: "abcdef" with start 1 and length 3 gives "bcd"; with start 2 and length 10
            // it gives "cdef"; "abc" with start 5 gives ""; null stays null.
            if (str?.Length > startIndex + maxLength)
            {
                return str.Substring(startIndex, maxLength);
            }
            return startIndex > 0 ? str?.Substring(Math.Min(startIndex, str.Length)) : str;
        }

        //存储流程代码的异常计数
        public static ConcurrentDictionary<string, int> FlowExceptions = new ConcurrentDictionary<string, int>();
    }
}
