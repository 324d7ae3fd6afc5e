// 替身（stand-in）：设备运行时数值单元 TALDAREN.Unit.RuntimeValue 中本项目调用的部分，按调用方编写；
// 包源不提供该单元，这里也没有设备：VariableDataCache 是宿主可直接写值的进程内变量缓存。
using System.Collections.Concurrent;
using TALDAREN.Unit.RuntimeValue.Models;

namespace TALDAREN.Unit.RuntimeValue.Models
{
    public interface IVariableValue
    {
        object Value { get; }
        int? DataQuality { get; }
    }

    public class VariableValue : IVariableValue
    {
        public VariableValue(object value, int? dataQuality = null)
        {
            Value = value;
            DataQuality = dataQuality;
        }

        public object Value { get; }
        public int? DataQuality { get; }
    }
}

namespace TALDAREN.Unit.RuntimeValue.Abstractions
{
    public interface IVariableChannelListener
    {
        Task RunAsync(TagChangedEventArgs args, CancellationToken token);
    }

    public interface IVariableDataCache
    {
        IDisposable CreateChannel(string name, IVariableChannelListener listener, bool waitListener, TimeSpan timeout, HashSet<string> variableFilter);
    }

    public class VariableChanged
    {
        public string Name { get; set; }
        public IVariableValue New { get; set; }
    }

    public class TagChangedEventArgs : EventArgs
    {
        public List<VariableChanged> Changeds { get; set; } = new List<VariableChanged>();
        public Guid? TraceId { get; set; }
    }

    /// <summary>进程内变量缓存：值变化时通知过滤器为空或包含该变量的每个通道</summary>
    public class VariableDataCache : IVariableDataCache
    {
        private readonly ConcurrentDictionary<string, IVariableValue> _values = new ConcurrentDictionary<string, IVariableValue>();
        private readonly ConcurrentDictionary<Channel, bool> _channels = new ConcurrentDictionary<Channel, bool>();

        public IDisposable CreateChannel(string name, IVariableChannelListener listener, bool waitListener, TimeSpan timeout, HashSet<string> variableFilter)
        {
            var channel = new Channel(this, listener, waitListener, timeout, variableFilter);
            _channels[channel] = true;
            return channel;
        }

        public async Task SetValueAsync(string name, object value, int? dataQuality = null, Guid? traceId = null)
        {
            if (_values.TryGetValue(name, out var kept) && Equals(kept.Value, value))
            {
                return;
            }
            var changed = new VariableValue(value, dataQuality);
            _values[name] = changed;
            var args = new TagChangedEventArgs { TraceId = traceId };
            args.Changeds.Add(new VariableChanged { Name = name, New = changed });
            foreach (var channel in _channels.Keys.Where(c => c.Filter == null || c.Filter.Contains(name)))
            {
                if (!channel.WaitListener)
                {
                    _ = channel.Listener.RunAsync(args, CancellationToken.None);
                    continue;
                }
                using var cts = new CancellationTokenSource(channel.Timeout);
                await Task.WhenAny(channel.Listener.RunAsync(args, cts.Token), Task.Delay(channel.Timeout)).ConfigureAwait(false);
            }
        }

        private sealed class Channel : IDisposable
        {
            private readonly VariableDataCache _cache;

            public Channel(VariableDataCache cache, IVariableChannelListener listener, bool waitListener, TimeSpan timeout, HashSet<string> filter)
            {
                _cache = cache;
                Listener = listener;
                WaitListener = waitListener;
                Timeout = timeout;
                Filter = filter;
            }

            public IVariableChannelListener Listener { get; }
            public bool WaitListener { get; }
            public TimeSpan Timeout { get; }
            public HashSet<string> Filter { get; }

            public void Dispose() => _cache._channels.TryRemove(this, out _);
        }
    }
}
