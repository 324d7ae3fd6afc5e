using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 流程参数数据类型
    /// </summary>
    public enum FlowParameterDataType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        [Design("String"), Description("字符串")]
        String,

        /// <summary>
        /// 整型
        /// </summary>
        [Design("Int"), Description("整型")]
        Int,

        /// <summary>
        /// 浮点型
        /// </summary>
        [Design("Float"), Description("浮点型")]
        Float,

        /// <summary>
        /// 布尔型
        /// </summary>
        [Design("Boolean"), Description("布尔型")]
        Boolean,

        /// <summary>
        /// 对象
        /// </summary>
        [Design("Object"), Description("对象")]
        Object
    }
}
