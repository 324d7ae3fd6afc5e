/*
 * Wraps an ILogger for one business process flow, filters low-level output and copies written
 * entries to static hooks. Log always forwards Information and higher. It forwards lower levels
 * only when debug output is switched on for this instance, for its category or for all categories,
 * and then passes the formatted line to OnLogFlowMessage. LogMessage and LogExceptionMessage
 * prefix text with flow and instance identifiers and write straight to the inner logger.
 * LogPressMessage writes to the flow's trace logger and to OnLogTraceMessage. DebugLogger and both
 * hooks are static, so every FlowLogger in the process shares them.
 */
using KissUtil;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.ExceptionHandling;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;

/// <summary>
/// 流程日志记录器
/// </summary>
public class FlowLogger : IFlowLogger, ILogger
{
    /// <summary>
    /// Inner logger that receives all output; IsEnabled and the helper methods call it directly, so
    /// the debug filtering in Log does not apply to them.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// May be null; every use goes through null-conditional access, so flow identifiers in messages
    /// then render as empty text.
    /// </summary>
    private readonly BusinessProcessflow _flow;

    /// <summary>
    /// 日志输出器
    /// </summary>
    public static ConcurrentDictionary<string, bool> DebugLogger { get; } = new ConcurrentDictionary<string, bool>();
    /// <summary>
    /// 绑定流程消息日志输出器
    /// </summary>
    public static LogFlowMessageAsync OnLogFlowMessage;

    /// <summary>
    /// 绑定流程消息日志输出器
    /// </summary>
    public static LogTraceMessageAsync OnLogTraceMessage;

    /// <summary>
    /// FlowLogger invokes both hook types without awaiting the Task they return.
    /// </summary>
    public delegate Task LogFlowMessageAsync(string categoryName, string message, LogLevel logLevel, BusinessProcessflow flow);
    public delegate Task LogTraceMessageAsync(string categoryName, string message, LogLevel logLevel, BusinessProcessflow flow);

    public FlowLogger(ILogger logger, string categoryName, BusinessProcessflow flow = null)
    {
        _logger = logger;
        _flow = flow;
        CategoryName = categoryName;
    }

    /// <summary>
    /// 创建日志消息
    /// </summary>
    /// <typeparam name="TState"></typeparam>
    /// <param name="logLevel"></param>
    /// <param name="eventId"></param>
    /// <param name="state"></param>
    /// <param name="exception"></param>
    /// <param name="formatter"></param>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        bool isLog = true;
        // Information and higher always reach the inner logger; Trace and Debug need one of the
        // debug switches below.
        if (logLevel >= LogLevel.Information)
        {
            _logger.Log(logLevel, eventId, state, exception, formatter);
        }
        else if (DebugLogger.TryGetValue("ALL", out var isAll) && isAll)
        {
            _logger.Log(logLevel, eventId, state, exception, formatter);
        }
        else if (EnableDebugLog || (DebugLogger.TryGetValue(CategoryName, out var enabled) && enabled))
        {
            _logger.Log(logLevel, eventId, state, exception, formatter);
        }
        else
        {
            isLog = false;
        }

        // 手动打印日志
        if (isLog && OnLogFlowMessage != null && !CategoryName.Contains("TALDAREN.Plugin.TraceLogger."))
        {
            string message = formatter(state, exception);
            // Prefixes the local time to the millisecond and the short level name from
            // GetLogLevel.
            message = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}] [{GetLogLevel(logLevel)}] {message}";

            OnLogFlowMessage(CategoryName, message, logLevel, _flow);
        }
    }
    public bool EnableDebugLog { get; set; }
    public string CategoryName { get; }

    public void LogPressMessage(string type, string variable, string quality, string traceId, LogLevel logLevel = LogLevel.Information)
    {
        // The trace logger always gets the line at Information level; logLevel only reaches
        // OnLogTraceMessage, which fires even when _flow is null.
        var logger = _flow?.TraceLogger;
        string message = $"[{type}] {variable}，Quality={quality}, TraceId={traceId}";
        logger?.LogInformation(message);

        if (OnLogTraceMessage != null)
        {
            message = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}] {message}";
            OnLogTraceMessage(CategoryName, message, logLevel, _flow);
        }
    }

    public void LogMessage(string message, string currentActivity = null, LogLevel logLevel = LogLevel.Information)
    {
        // A blank currentActivity falls back to the flow's current task name.
        string task = string.IsNullOrWhiteSpace(currentActivity) ? _flow?.CurrentTaskName : currentActivity;
        message = $"[{_flow?.Instance?.ProcessflowID}] [{_flow?.Name}]【实例={_flow?.Instance?.ProcID}】->【{task}】{message} ";
        // Goes straight to the inner logger, so Trace or Debug text written here skips the
        // DebugLogger checks in Log.
        _logger.LogWithLevel(logLevel, message);

        if (OnLogFlowMessage != null)
        {
            message = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}] [{GetLogLevel(logLevel)}] {message}";
            OnLogFlowMessage(CategoryName, message, logLevel, _flow);
        }
    }

    private const string _exceptionCounterName = "Flow_Exception";
    public void LogExceptionMessage(Exception ex, string currentActivity = null, LogLevel? logLevel = LogLevel.Critical)
    {
        // The default is Critical; only an explicit null lets the exception's own GetLogLevel
        // choose the level.
        LogLevel level = logLevel ?? ex.GetLogLevel();

        System.Text.StringBuilder detailBuilder = new System.Text.StringBuilder();

        AddExceptionToDetails(ex, detailBuilder, true);

        LogMessage(detailBuilder.ToString(), currentActivity, level);
        // Counts each logged exception under the Flow_Exception name when the flow exposes
        // metrics.
        _flow?.Metrics?.Counter(_exceptionCounterName);
    }
    public bool IsEnabled(LogLevel logLevel)
    {
        return _logger.IsEnabled(logLevel);
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        return _logger.BeginScope(state);
    }

    /// <summary>
    /// Appends the type name and message, then any user-friendly details and the stack trace. It
    /// then recurses, depth first, into the inner exception and into each inner exception of an
    /// AggregateException.
    /// </summary>
    protected virtual void AddExceptionToDetails(Exception exception, System.Text.StringBuilder detailBuilder, bool sendStackTraceToClients)
    {
        detailBuilder.AppendLine(exception.GetType().Name + ": " + exception.Message);
        if (exception is IUserFriendlyException && exception is IHasErrorDetails withDetails)
        {
            var details = withDetails.Details;
            if (!details.IsNullOrEmpty())
            {
                detailBuilder.AppendLine(details);
            }
        }
        if (sendStackTraceToClients && !string.IsNullOrEmpty(exception.StackTrace))
        {
            detailBuilder.AppendLine("STACK TRACE: " + exception.StackTrace);
        }

        if (exception.InnerException != null)
        {
            AddExceptionToDetails(exception.InnerException, detailBuilder, sendStackTraceToClients);
        }

        if (exception is AggregateException aggException && !aggException.InnerExceptions.IsNullOrEmpty())
        {
            foreach (Exception innerException in aggException.InnerExceptions)
            {
                AddExceptionToDetails(innerException, detailBuilder, sendStackTraceToClients);
            }
        }
    }

    /// <summary>
    /// LogLevel.None maps to null, which leaves the level brackets in the prefix empty.
    /// </summary>
    public string GetLogLevel(LogLevel logLevel) => logLevel switch
    {
        LogLevel.Trace => "Trace",
        LogLevel.Debug => "Debug",
        // ******** 重点，级别名称不一样
        LogLevel.Information => "Info",
        LogLevel.Warning => "Warn",
        LogLevel.Error => "Error",
        LogLevel.Critical => "Fatal",
        _ => null,
    };
}
