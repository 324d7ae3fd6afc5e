using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 钉钉通知类型
    /// </summary>
    public enum DingtalkNoticeType
    {
        /// <summary>
        /// 文本
        /// </summary>
        [Design("文本")]
        Text,

        /// <summary>
        /// Markdown
        /// </summary>
        [Design("Markdown")]
        Markdown,

        /// <summary>
        /// 卡片
        /// </summary>
        [Design("卡片")]
        Card
    }
}
