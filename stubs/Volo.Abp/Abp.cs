// 替身（stand-in）：ABP 框架（Volo.Abp.*）中本项目调用的部分，按调用方编写；包源不提供 Volo.Abp。
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Volo.Abp.ExceptionHandling;

namespace Volo.Abp
{
    public interface IUserFriendlyException { }

    /// <summary>业务异常：带错误码、详情与日志级别</summary>
    public class BusinessException : Exception, IHasErrorDetails
    {
        public BusinessException(string code = null, string message = null, string details = null, Exception innerException = null, LogLevel logLevel = LogLevel.Warning)
            : base(message, innerException)
        {
            Code = code;
            Details = details;
            LogLevel = logLevel;
        }

        public string Code { get; set; }
        public string Details { get; set; }
        public LogLevel LogLevel { get; set; }
    }
}

namespace Volo.Abp.ExceptionHandling
{
    public interface IHasErrorDetails
    {
        string Details { get; }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData);
    }

    /// <summary>进程内事件总线：把发布的事件交给订阅了该事件类型的处理器</summary>
    public class LocalEventBus : ILocalEventBus
    {
        private readonly ConcurrentDictionary<Type, List<Func<object, Task>>> _handlers = new ConcurrentDictionary<Type, List<Func<object, Task>>>();

        public void Subscribe<TEvent>(Func<TEvent, Task> handler)
        {
            var handlers = _handlers.GetOrAdd(typeof(TEvent), _ => new List<Func<object, Task>>());
            lock (handlers)
            {
                handlers.Add(e => handler((TEvent)e));
            }
        }

        public Task PublishAsync<TEvent>(TEvent eventData)
        {
            if (!_handlers.TryGetValue(typeof(TEvent), out var handlers))
            {
                return Task.CompletedTask;
            }
            Func<object, Task>[] subscribed;
            lock (handlers)
            {
                subscribed = handlers.ToArray();
            }
            return Task.WhenAll(subscribed.Select(h => h(eventData)));
        }
    }
}

namespace Volo.Abp.Json
{
    public interface IJsonSerializer
    {
        string Serialize(object obj);
    }

    /// <summary>交给 System.Text.Json 序列化</summary>
    public class SystemTextJsonSerializer : IJsonSerializer
    {
        /// <summary>
        /// Uses default System.Text.Json options, so property names keep their C# casing, whereas
        /// ABP's serializer writes camelCase by default.
        /// </summary>
        public string Serialize(object obj) => JsonSerializer.Serialize(obj);
    }
}

namespace Volo.Abp.ObjectExtending
{
    /// <summary>
    /// Empty here, whereas ABP's ExtensibleObject carries an ExtraProperties dictionary.
    /// </summary>
    public class ExtensibleObject { }
}

namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static bool IsNullOrWhiteSpace(this string str) => string.IsNullOrWhiteSpace(str);
    }

    public static class AbpExceptionExtensions
    {
        /// <summary>异常自带的日志级别，没有则取默认级别</summary>
        public static LogLevel GetLogLevel(this Exception exception, LogLevel defaultLevel = LogLevel.Error)
        {
            // Only BusinessException supplies its own level here, whereas ABP reads it from any
            // exception that implements IHasLogLevel.
            return exception is Volo.Abp.BusinessException business ? business.LogLevel : defaultLevel;
        }
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> source) => source == null || source.Count == 0;

        /// <summary>没有满足条件的项时才添加工厂创建的项</summary>
        public static bool AddIfNotContains<T>(this ICollection<T> source, Func<T, bool> predicate, Func<T> itemFactory)
        {
            if (source.Any(predicate))
            {
                return false;
            }
            source.Add(itemFactory());
            return true;
        }
    }
}

namespace Microsoft.Extensions.Logging
{
    public static class AbpLoggerExtensions
    {
        public static void LogWithLevel(this ILogger logger, LogLevel logLevel, string message)
        {
            logger.Log(logLevel, message);
        }

        public static void LogException(this ILogger logger, Exception ex, LogLevel? level = null)
        {
            logger.Log(level ?? ex.GetLogLevel(), ex, ex.Message);
        }
    }
}
