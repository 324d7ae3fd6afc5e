using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 活动动作
    /// </summary>
    public enum ActivityAction
    {
        /// <summary>
        /// 进入查询
        /// </summary>
        [Design("QueryEnter"), Description("查询进入时")]
        QueryEnter,

        /// <summary>
        /// 步骤进入
        /// </summary>
        [Design("OnEnter"), Description("步骤进入时")]
        Enter,

        /// <summary>
        /// 执行
        /// </summary>
        [Design("OnExecute"), Description("步骤执行时")]
        Execute,

        /// <summary>
        /// 退出查询
        /// </summary>
        [Design("QueryExit"), Description("查询退出时")]
        QueryExit,

        /// <summary>
        /// 步骤退出
        /// </summary>
        [Design("OnExit"), Description("步骤退出时")]
        Exit,
    }
}
