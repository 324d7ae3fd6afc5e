/*
 * Builds the test host: a service provider that logs at every level into an in-memory LogSink,
 * uses a local event bus and a metrics counter shared by all hosts, and has the flow-management
 * services added on top. Flow assembles the given steps and transitions into a builder, then
 * creates a BusinessProcessflow seeded the way a host would seed it: a flow instance, a first step
 * record at level "00", and the data items the flow reads. Tests make a Host, call Flow, run the
 * flow, and search Logs with Has.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using TALDAREN.Plugin.FlowManagement.Abstractions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using TALDAREN.Plugin.MesSuite.Abstractions;
using Volo.Abp.EventBus.Local;
using Xunit;

// 流程日志器、异常计数与性能计数是静态的，测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Tests;

/// <summary>测试里宿主的一方：注册服务，像宿主一样建立流程实例</summary>
internal sealed class Host
{
    /// <summary>BusinessProcessflow 把性能计数缓存在静态字段里，所有流程共用这一个</summary>
    public static readonly InMemoryLmesMetrics Metrics = new InMemoryLmesMetrics();

    /// <summary>
    /// Each host has its own sink. Has therefore only sees lines logged through this host's service
    /// provider.
    /// </summary>
    public LogSink Logs { get; } = new LogSink();
    public LocalEventBus EventBus { get; } = new LocalEventBus();
    public ServiceProvider Services { get; }

    public Host()
    {
        // The minimum level is Trace so that debug and trace lines reach the sink. Every host
        // registers the same static Metrics instance, so counter totals carry over from one test
        // to the next.
        Services = new ServiceCollection()
            .AddLogging(logging => logging.AddProvider(Logs).SetMinimumLevel(LogLevel.Trace))
            .AddSingleton<ILocalEventBus>(EventBus)
            .AddSingleton<ILmesMetrics>(Metrics)
            .TryAddFlowManagement()
            .BuildServiceProvider();
    }

    /// <summary>组装流程：步骤与迁移按给出的顺序加入</summary>
    public static ProcessflowBuilder Builder(params object[] parts)
    {
        // Parts are added in the order given. Any part that is not an Activity is cast to
        // Transition, and an object of another type throws InvalidCastException.
        var builder = new ProcessflowBuilder();
        foreach (var part in parts)
        {
            if (part is Activity activity)
                builder.AddActivity(activity);
            else
                builder.AddTransition((Transition)part);
        }
        return builder;
    }

    /// <summary>流程实例与第一个步骤记录（级号 "00"）由宿主建立</summary>
    public BusinessProcessflow Flow(params object[] parts)
    {
        // CaseId and the instance id are both "1001", and the flow name and ProcName are both
        // "装配线". J9 and J11 expect these values in log text and trace ids.
        var flow = new BusinessProcessflow(Builder(parts)) { Name = "装配线", CaseId = "1001" };
        var instance = new FlowInstance("1001") { ProcName = "装配线", ProcessflowID = 7, StartTime = DateTime.Now };
        // The first record has TaskID 1, TaskSeq 1, level "00", key "K" and label "L". J2 expects
        // later steps to get ids 2 and 3 and to carry the same level, key and label.
        var first = new FlowItem { ProcID = "1001", TaskID = 1, TaskSeq = 1, TaskName = "开始", LevelCode = "00", KeyInfo = "K", KeyLabel = "L", StartTime = DateTime.Now };
        instance.FlowItems.Add(first);
        // The instance counters start from the first record's ids. Numbering of new records
        // continues from these values.
        instance.FlowItemNewTask = first.TaskID;
        instance.FlowItemNewSeq = first.TaskSeq;
        flow.CurrentTaskId = first.TaskID;
        // FlowTrack is the same list object as instance.FlowItems. CurrentTask holds the first
        // record's id, matching CurrentTaskId.
        flow.DataItems["IServiceProvider"] = Services;
        flow.DataItems.FlowInstance = instance;
        flow.DataItems.FlowTrack = instance.FlowItems;
        flow.DataItems["CurrentTask"] = first.TaskID;
        flow.DataItems["Flow_Logger"] = flow.Logger;
        return flow;
    }

    /// <summary>
    /// A null condition leaves the transition unconditional. The kernel follows such a transition
    /// whenever its source step exits.
    /// </summary>
    public static Transition Go(string source, string sink, Condition condition = null)
    {
        return new Transition(source, sink) { Condition = condition };
    }
}

/// <summary>收集写出的日志</summary>
internal sealed class LogSink : ILoggerProvider, ILogger
{
    /// <summary>
    /// A thread-safe queue lets several branches or listener tasks log at the same time without
    /// locking.
    /// </summary>
    public ConcurrentQueue<(string Category, LogLevel Level, string Message)> Entries { get; } = new();

    private string _category = "";

    /// <summary>
    /// Each category gets its own LogSink that remembers the category name and points Target back
    /// at the provider. All entries therefore end up in the provider's single queue.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => new LogSink { _category = categoryName, Target = this };

    private LogSink Target { get; init; }

    /// <summary>
    /// A sink made by CreateLogger writes into its Target. A sink used directly as a logger, as J9
    /// does, has a null Target and writes into its own Entries under an empty category.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        (Target ?? this).Entries.Enqueue((_category, logLevel, formatter(state, exception)));
    }

    /// <summary>
    /// Every level is reported as enabled, so the only filtering comes from the logging options and
    /// the flow's own logger. Scopes are not recorded.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;
    public IDisposable BeginScope<TState>(TState state) => null;
    public void Dispose() { }

    /// <summary>
    /// Has does a substring match on messages of any category and level.
    /// </summary>
    public bool Has(string text) => Entries.Any(e => e.Message.Contains(text));
}
