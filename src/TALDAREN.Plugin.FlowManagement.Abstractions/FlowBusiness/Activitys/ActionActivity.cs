/*
 * Runs an action supplied by a subclass at one chosen point of an activity's lifecycle, and
 * otherwise defers to BusinessActivity. Each overridden hook checks whether Action names its own
 * stage, calls InvokeAsync only in that case, and then delegates to the base implementation. The
 * exception is the two query hooks: they return false without consulting the base when the action
 * reports failure. InvokeAsync wraps ExecuteActionAsync and skips it when IsDisabled is set. When
 * IsSynchronous is true it awaits the action and catches its errors; otherwise it starts the
 * action and logs errors from a continuation.
 */
using System;
using System.Threading.Tasks;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Text.Json.Serialization;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using SYC.Flow.Kernel.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys
{
    ///<summary>
    /// 动作环节
    /// </summary>
    [Serializable]
    [DesignAttribute("动作环节", "用于执行某些外部动作的流程环节",Visible =false, Sort=1)]
    [CategoryAttribute("通用步骤")]
    public abstract class ActionActivity : BusinessActivity
    {
        /// <summary>
        /// 获取是否可以进入
        /// </summary>
        /// <param name="args">参数</param>
        /// <returns>是否可以进入</returns>
        public override async Task<bool> CanEnterAsync(ProcessflowEventArgs args)
        {
            // A true value from InvokeAsync means the action threw, so at the QueryEnter stage a
            // failing action vetoes entry instead of letting the base decide.
            bool cancel = false;
            if (Action == ActivityAction.QueryEnter)
            {
                cancel = await InvokeAsync(args).ConfigureAwait(false);
            }
            if (cancel)
            {
                return false;
            }
            // Reached when Action names another stage or the action succeeded, so the base rule
            // decides.
            return await base.CanEnterAsync(args).ConfigureAwait(false);
        }

        /// <summary>
        /// 进入时执行
        /// </summary>
        /// <param name="args">参数</param>
        public override async Task EnterAsync(ProcessflowEventArgs args)
        {
            if (Action == ActivityAction.Enter)
            {
                // The outcome is ignored here: a failed Enter action is logged inside InvokeAsync,
                // and entry continues with the base step.
                await InvokeAsync(args).ConfigureAwait(false);
            }
            await base.EnterAsync(args).ConfigureAwait(false);
        }

		
		/// <summary>
        /// 进入时流转处理
        /// </summary>
        /// <param name="args">参数</param>
        public override async Task ProcessAsync(ProcessflowEventArgs args)
        {
            if (Action == ActivityAction.Execute)
            {
                await InvokeAsync(args).ConfigureAwait(false);
            }
            await base.ProcessAsync(args).ConfigureAwait(false);
        }

        /// <summary>
        /// 是否可以退出
        /// </summary>
        /// <param name="args">参数</param>
        /// <returns>是否可以退出</returns>
        public async override Task<bool> CanExitAsync(ProcessflowEventArgs args)
        {
            bool cancel = false;
            if (Action == ActivityAction.QueryExit)
            {
                // This is the same veto as in CanEnterAsync, applied to leaving: with Action set
                // to QueryExit, an exception from the action makes this return false.
                cancel = await InvokeAsync(args).ConfigureAwait(false);
            }
            if (cancel)
            {
                return false;
            }
            return await base.CanExitAsync(args).ConfigureAwait(false);
        }

        /// <summary>
        /// 离开时执行
        /// </summary>
        /// <param name="args">参数</param>
        /// <returns>异步线程</returns>
        public override async Task ExitAsync(ProcessflowEventArgs args)
        {
            if (Action == ActivityAction.Exit)
            {
                await InvokeAsync(args).ConfigureAwait(false);
            }
            await base.ExitAsync(args).ConfigureAwait(false);
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<bool> InvokeAsync(ProcessflowEventArgs args)
        {
            // A disabled activity runs nothing and reports no failure, so the query hooks fall
            // through to the base result.
            if (IsDisabled)
            {
                return false;
            }
            bool cancel = false;
            if (IsSynchronous)
            {
                try
                {
                    // Synchronous mode waits for the action; any exception is logged at Critical
                    // level and turned into a true result instead of reaching the caller.
                    await ExecuteActionAsync(args).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    cancel = true;
                    Flow.Logger.LogExceptionMessage(exc, null, LogLevel.Critical);
                }
            }
            else
            {
                // Asynchronous mode starts the action without awaiting it. The continuation logs a
                // faulted task at Critical level when it finishes, and the method returns without
                // waiting for that continuation.
                ExecuteActionAsync(args).ContinueWith(delegate(Task task)
                {
                    if (!task.IsCompletedSuccessfully
                        && task.Exception != null)
                    {
                        cancel = true;
                        Flow.Logger.LogExceptionMessage(
                            task.Exception, null, LogLevel.Critical);
                    }
                });
            }
            return cancel;
        }

        /// <summary>
        /// This is the concrete activity's work; any exception it throws is absorbed by InvokeAsync
        /// as described there.
        /// </summary>
        protected abstract Task ExecuteActionAsync(ProcessflowEventArgs args);

        /// <summary>
        /// 执行时机
        /// </summary>
        [DesignAttribute("执行时机", "执行的时机", Sort = 20)]
        [CategoryAttribute("基本信息")]
        [DataMember]
        public virtual ActivityAction Action { get; set; } = ActivityAction.Execute;

     

        /// <summary>
        /// 同步处理
        /// </summary>
        [DesignAttribute("同步处理", "同步处理",Sort=1)]
        [CategoryAttribute("基本信息")]
        [DataMember]
        
        public virtual Boolean IsSynchronous { get; set; } = true;

    }
}
