using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel.Model;
using SYC.Flow.Kernel;
using System;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
    /// <summary>
    /// Describes one flow step: its identity, its loggers, its signal parameters and its stage
    /// handlers.
    /// </summary>
    public class FlowProcessor
    {
        /// <summary>
        ///  类别名称
        /// </summary>
        public virtual string CategoryName { get; set; }

        /// <summary>
        ///  本地日志记录
        /// </summary>
        public virtual IFlowLogger Logger { get; set; }

        /// <summary>
        ///  跟踪日志记录
        /// </summary>
        public virtual IFlowLogger TraceLogger { get; set; }

        /// <summary>
        ///  过程名称
        /// </summary>
        public virtual string ProcName { get; set; }

        /// <summary>
        ///  流程Id
        /// </summary>
        public virtual int FlowId { get; set; }

        /// <summary>
        ///  流程版本
        /// </summary>
        public virtual int? FlowVersion { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public virtual string FlowName { get; set; }

        /// <summary>
        /// 信号参数集合
        /// </summary>
        public virtual SignalParameterCollection Parameters { get; set; } = new SignalParameterCollection();

        /// <summary>
        /// 应用数据
        /// </summary>
        public virtual object ApplicationData { get; set; }

        /// <summary>
        /// 进入事件
        /// </summary>
        [Obsolete("Use OnEnterAsync instead")]
        public EventHandler? OnEnter;

        /// <summary>
        /// 执行事件
        /// </summary>
        [Obsolete("Use OnExecuteAsync instead")]
        public EventHandler? OnExecute;

        /// <summary>
        /// 退出事件
        /// </summary>
        [Obsolete("Use OnExitAsync instead")]
        public EventHandler? OnExit;

        /// <summary>
        /// Async stage handlers that replace the obsolete EventHandler fields above. All of them
        /// are public nullable fields that start unset.
        /// </summary>
        public FlowEventHandler? OnEnterAsync;
        public FlowEventHandler? OnExecuteAsync;
        public FlowEventHandler? OnExitAsync;
    }
}
