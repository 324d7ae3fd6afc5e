// 替身（stand-in）：工作流内核 SYC.Flow.Kernel 的基础类型（设计特性、事件参数、流程上下文、校验结果、辅助方法），
// 按本项目的调用方编写；包源不提供真实内核。
using System.Collections;
using System.Collections.Concurrent;
using SYC.Flow.Kernel.Enums;

namespace SYC.Flow.Kernel
{
    /// <summary>设计器显示信息</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DesignAttribute : Attribute
    {
        public DesignAttribute(string name, string description = null)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
        public int Sort { get; set; }
        public bool Visible { get; set; } = true;
        public string PropertyType { get; set; }
    }

    public delegate Task FlowEventHandler(object sender, EventArgs e);

    /// <summary>流程上下文（流转数据集），可并发读写，未知键读出 null</summary>
    public class DataItemCollection : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public object this[string key]
        {
            get => _items.TryGetValue(key, out var value) ? value : null;
            set => _items[key] = value;
        }

        public object FlowInstance { get => this[nameof(FlowInstance)]; set => this[nameof(FlowInstance)] = value; }
        public object ApplicationData { get => this[nameof(ApplicationData)]; set => this[nameof(ApplicationData)] = value; }
        public object FlowTrack { get => this[nameof(FlowTrack)]; set => this[nameof(FlowTrack)] = value; }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProcessflowEventArgs : EventArgs
    {
        public DataItemCollection DataItems { get; set; }
        public string LevelCode { get; set; }
        public string LevelKey { get; set; }
        public string LevelLabel { get; set; }
    }

    /// <summary>校验结果，Error 不为空即校验失败</summary>
    public class ValidateObject
    {
        public ValidateObject(object target)
        {
            Target = target;
        }

        public object Target { get; }
        public Exception Error { get; set; }
    }

    /// <summary>父子流程参数对照表：父流程参数名 -> 子流程参数名</summary>
    public class ParameterMapCollection : Dictionary<string, string> { }

    public static class OperatorHelper
    {
        public static string Operator(PropertyOperator op) => op switch
        {
            PropertyOperator.等于 => "=",
            PropertyOperator.不等于 => "<>",
            PropertyOperator.大于 => ">",
            PropertyOperator.大于等于 => ">=",
            PropertyOperator.小于 => "<",
            PropertyOperator.小于等于 => "<=",
            _ => "like",
        };
    }

    /// <summary>并行分支级号 "父级号-键:序号" 的解析</summary>
    public static class ParallelHelper
    {
        public static string GetParentLevel(string code) => code.Substring(0, code.LastIndexOf('-'));

        public static string GetCurrentKey(string code)
        {
            var start = code.LastIndexOf('-') + 1;
            return code.Substring(start, code.IndexOf(':', start) - start);
        }
    }
}

namespace SYC.Flow.Kernel.Model
{
    /// <summary>信号参数集合：参数名 -> 参数值</summary>
    public class SignalParameterCollection : Dictionary<string, object> { }
}
