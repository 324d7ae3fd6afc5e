/*
 * Terminates a process-flow instance. On entry it registers an already-finished FlowItem, then
 * also runs BusinessActivity's entry. CanExitAsync always returns false, so no transition leaves
 * this step. Its ProcessAsync finishes the flow and logs the total time. It can then restart the
 * flow through ResetEventAsync with a tag-change flag and, when a stopwatch exists, record the
 * time as a metric tagged by the pinyin of the process name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using SYC.Flow.Kernel;
using System.ComponentModel;
using SYC.Flow.Kernel.Enums;
using Microsoft.Extensions.Logging;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System.Runtime.Serialization;
using KissUtil.Helpers;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    /// <summary>
    /// 结束活动节点
    /// </summary>
    [Serializable]
    [Design("结束", "当运行到结束步骤时，将结束整个工艺流实例。并将工艺流实例中其他尚未处理的步骤自动结束", Sort = 1)]
    [Category("通用步骤")]
    public class EndActivity : BusinessActivity
    {
        public override TransitionSplitType SplitType
        {
            get { return TransitionSplitType.Single; }
        }

        public override ActivityRunMode EnterMode
        {
            get { return ActivityRunMode.Immediately; }
        }

        public override ActivityRunMode ExitMode
        {
            get { return ActivityRunMode.Immediately; }
        }

        /// <summary>
        /// Fixed to false so the static switch cannot skip ending; the context key
        /// "&lt;Name&gt;_IsActivityDisabled" checked in ExecuteAsync still can.
        /// </summary>
        public override bool IsDisabled => false;
        /// <summary>
        /// 重启流程后，更新某个变量值以确保流程重启后能识别到变更
        /// </summary>
        [Design("标签变更", "重启流程后，设置条件以确保只有当变量重新变化时才触发业务处理，以避免重复处理")]
        [Category("基本信息")]
        [DataMember]
        public virtual bool? NeedTagChange { get; set; }

        protected virtual void EndingProcessInstance(ProcessflowEventArgs args)
        {
            ((BusinessProcessflow)Owner).FinishFlow();
        }
        FlowItem flowItem;

        public override Task EnterAsync(ProcessflowEventArgs e)
        {
            // This item is created already finished with AutoFinish = 1; base.EnterAsync then adds
            // BusinessActivity's own item when NewFlowItem is set, and overwrites CurrentTaskId
            // with that item's ID.
            flowItem = new FlowItem();
            flowItem.StartTime = DateTime.Now;
            flowItem.FinishTime = DateTime.Now;
            flowItem.TaskStat = FlowItemStatus.Finished;
            flowItem.AutoFinish = 1;
            flowItem.TaskName = Name;
            flowItem.Alias = this.Alias;
            flowItem.LevelCode = e.LevelCode;
            FlowItem curObj = ((BusinessProcessflow)Owner).CurrentTask;
            string keyInfo = (curObj.KeyInfo == null) ? "" : curObj.KeyInfo;
            string keyLabel = (curObj.KeyLabel == null) ? "" : curObj.KeyLabel;
            flowItem.KeyInfo = (e.LevelKey == null) ? keyInfo : e.LevelKey;
            flowItem.KeyLabel = (e.LevelLabel == null) ? keyLabel : e.LevelLabel;
            this.Flow.AddTask(new FlowItem[] { flowItem }, this);
            this.Flow.CurrentTaskId = flowItem.TaskID;
            return base.EnterAsync(e);
        }
        public override Task<bool> CanExitAsync(ProcessflowEventArgs args)
        {
            return Task.FromResult(false);
        }
        /// <summary>
        /// 是否自动重新生成流程实例
        /// </summary>
        [DataMember]
        [Design("新建实例", "步骤执行完后，是否启动一个新的流程实例（重复执行，第一次生效）")]
        [Category("基本信息")]
        public virtual bool AutoResetEvent { get; set; } = true;

        [Design("性能采样", "性能采样")]
        [Category("基本信息")]
        [DataMember]
        public virtual bool EnableCounter { get; set; } = true;
        /// <summary>
        /// 临时缓存流程拼音
        /// </summary>
        private static ConcurrentDictionary<String, String> procNamePinyins = new ConcurrentDictionary<string, string>();

        public async override Task ProcessAsync(ProcessflowEventArgs args)
        {
            EndingProcessInstance(args);
            this.Flow.Instance.Stopwatch?.Stop();
            // Uses the stopwatch if there is one, else the instance's stored elapsed time, else 0.
            var ms = this.Flow.Instance.Stopwatch?.ElapsedMilliseconds ?? this.Flow.Instance.ElapsedMilliseconds ?? 0;
            this.Flow.Logger.LogMessage($"Exit，总耗时：{ms}毫秒", this.Name, LogLevel.Information);
            //是否重置流程                        
            if (this.AutoResetEvent)
            {
                bool? flag = null;
                // A true property wins; when it is null or false, the context value
                // "NeedTagChange" decides. Example: property false with context "1" gives flag
                // true.
                if (this.NeedTagChange == true)
                {
                    flag = this.NeedTagChange;
                    
                }
                else
                {
                    flag =this.ToBoolOrNull(this.Flow.DataItems["NeedTagChange"]);
                }
                // Only an exact true is passed on, so a null or unparseable flag resets without
                // requiring a tag change.
                await this.Flow.ResetEventAsync(flag == true, Name).ConfigureAwait(false);

            }

            // The metric is recorded only when a stopwatch exists, even though ms may have come
            // from the fallback.
            if (this.EnableCounter && this.Flow.Instance.Stopwatch != null)
            {
                if (!procNamePinyins.TryGetValue(this.Flow.Instance.ProcName, out string tag))
                {
                    tag = StringHelper.PinYin(this.Flow.Instance.ProcName);
                    procNamePinyins.TryAdd(this.Flow.Instance.ProcName, tag);
                }
                this.Flow.Metrics.Counter(tag, ms,"ms");
            }
        }
    }
}
