using System;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    /// <summary>
    /// 标记保存流程上下文标识（流转数据Key）的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FlowItemKeyAttribute : Attribute
    {
    }
}
