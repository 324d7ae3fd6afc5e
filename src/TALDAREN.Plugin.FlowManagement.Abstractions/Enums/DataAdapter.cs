using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 数据适配器
    /// </summary>
    public enum DataAdapter
    {
        /// <summary>
        /// 普通数据处理适配器
        /// </summary>
        [Design("普通数据处理适配器"), Description("能够在第一时间，第一手接触到流式数据，本身不具备处理数据粘分包的能力，需要自己实现。")]
        NormalDataHandlingAdapter,

        /// <summary>
        /// Json格式数据处理适配器
        /// </summary>
        [Design("Json格式数据处理适配器"), Description("Json格式数据处理适配器，是一个非常不错的解决纯Json字符串粘、分包的方案，它能将符合Json标准的数据准确地分割出来。并且能把其中的杂质数据一起提取出来。")]
        JsonPackageAdapter
    }
}
