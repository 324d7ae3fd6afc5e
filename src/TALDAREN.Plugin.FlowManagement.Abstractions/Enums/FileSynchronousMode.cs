using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 文件同步方式
    /// </summary>
    public enum FileSynchronousMode
    {
        /// <summary>
        /// 重名时覆盖
        /// </summary>
        [Design("覆盖"), Description("重名时覆盖")]
        Cover,

        /// <summary>
        /// 重名时重命名文件
        /// </summary>
        [Design("重命名"), Description("重名时重命名文件")]
        Rename,

        /// <summary>
        /// 重名时跳过
        /// </summary>
        [Design("跳过"), Description("重名时跳过")]
        Skip
    }
}
