// 替身（stand-in）：MES 平台 TALDAREN.Plugin.MesSuite.Abstractions 中本项目调用的部分，按调用方编写；包源不提供该平台。
using System.Collections.Concurrent;

namespace TALDAREN.Plugin.MesSuite.Abstractions
{
    public interface ILmesMetrics
    {
        void Counter(string name, long value = 1, string unit = null);
    }

    /// <summary>进程内性能计数：按名称累加</summary>
    public class InMemoryLmesMetrics : ILmesMetrics
    {
        private readonly ConcurrentDictionary<string, long> _counters = new ConcurrentDictionary<string, long>();

        public void Counter(string name, long value = 1, string unit = null)
        {
            _counters.AddOrUpdate(name, value, (_, total) => total + value);
        }

        public long Get(string name) => _counters.TryGetValue(name, out var total) ? total : 0;
    }
}

namespace TALDAREN.Plugin.MesSuite.Abstractions.Enums
{
    public abstract class IntegerEnumeration
    {
        protected IntegerEnumeration() { }

        protected IntegerEnumeration(int value, string name, string description = null)
        {
            Value = value;
            Name = name;
            Description = description;
        }

        public int Value { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public abstract class StringEnumeration
    {
        protected StringEnumeration() { }

        protected StringEnumeration(string value, string name, string description = null)
        {
            Value = value;
            Name = name;
            Description = description;
        }

        public string Value { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace TALDAREN.Plugin.MesSuite.Abstractions.Models
{
    /// <summary>流程上下文的副本：键 -> 值</summary>
    public class FlowItemCollection : Dictionary<string, object> { }

    public class PagedResult<T> { }

    public class PagedAndSortedResultRequest { }

    public class AssociationObject { }

    public class ExtraProperty { }
}

namespace TALDAREN.Plugin.MesSuite.Abstractions.Events
{
    public class ProcessFlowEto(string name, Models.FlowItemCollection flowItems)
    {
        public string Name { get; } = name;
        public Models.FlowItemCollection FlowItems { get; } = flowItems;
    }

    public class ProductDeliveryEto(string name, Models.FlowItemCollection flowItems)
    {
        public string Name { get; } = name;
        public Models.FlowItemCollection FlowItems { get; } = flowItems;
    }
}
