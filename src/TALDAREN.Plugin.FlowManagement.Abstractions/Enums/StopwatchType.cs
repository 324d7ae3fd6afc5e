using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 计时类型
    /// </summary>
    public enum StopwatchType
    {
        /// <summary>
        /// 不计时
        /// </summary>
        [Design("None"), Description("不计时")]
        None,

        /// <summary>
        /// 开始计时
        /// </summary>
        [Design("Start"), Description("开始计时")]
        Start,

        /// <summary>
        /// 计时清零
        /// </summary>
        [Design("Reset"), Description("计时清零")]
        Reset,

        /// <summary>
        /// 清零后重新计时
        /// </summary>
        [Design("Restart"), Description("清零后重新计时")]
        Restart,

        /// <summary>
        /// 停止计时
        /// </summary>
        [Design("Stop"), Description("停止计时")]
        Stop
    }
}
