/*
 * Extends the standard ILogger with flow-oriented helpers. Implementations must supply an
 * activity-tagged LogMessage, a device-value logger and an exception logger. The level-specific
 * shortcuts all route through LogMessage. A debug switch and a category name are exposed as state
 * for the implementation to honour.
 */
using System;
using Microsoft.Extensions.Logging;


namespace TALDAREN.Plugin.FlowManagement.Abstractions;

public interface IFlowLogger : Microsoft.Extensions.Logging.ILogger
{
    /// <summary>
    /// 是否开启debug日志
    /// </summary>
    bool EnableDebugLog { get; set; }

    /// <summary>
    /// 类别名称
    /// </summary>
    string CategoryName { get; }

    /// <summary>
    /// 记录设备采集值
    /// </summary>
    /// <param name="type">日志类型</param>
    /// <param name="variable">采集对象</param>
    /// <param name="quality">变量值</param>
    /// <param name="traceId"></param>
    /// <param name="logLevel"></param>
    void LogPressMessage(string type, string variable, string quality, string traceId, Microsoft.Extensions.Logging.LogLevel logLevel = Microsoft.Extensions.Logging.LogLevel.Information);

    /// <summary>
    /// 记录日志
    /// </summary>
    /// <param name="message"></param>
    /// <param name="currentActivity"></param>
    /// <param name="logLevel"></param>
    void LogMessage(string message, string? currentActivity = null, Microsoft.Extensions.Logging.LogLevel logLevel = Microsoft.Extensions.Logging.LogLevel.Information);
    /// <summary>
    /// Unlike the other helpers, the level here is nullable and defaults to Critical. What a null
    /// level means is left to the implementation.
    /// </summary>
    void LogExceptionMessage(Exception ex, string? currentActivity = null, Microsoft.Extensions.Logging.LogLevel? logLevel = Microsoft.Extensions.Logging.LogLevel.Critical);

    /// <summary>
    /// This shortcut and the three that follow only fix a default level and call LogMessage, so
    /// overriding LogMessage changes all four. A caller can still pass a different level
    /// explicitly.
    /// </summary>
    void LogWarningMessage(string message, string? currentActivity = null, LogLevel logLevel = LogLevel.Warning) => LogMessage(message, currentActivity, logLevel);

    void LogErrorMessage(string message, string? currentActivity = null, LogLevel logLevel = LogLevel.Error) => LogMessage(message, currentActivity, logLevel);

    void LogDebugMessage(string message, string? currentActivity = null, LogLevel logLevel = LogLevel.Debug) => LogMessage(message, currentActivity, logLevel);

    void LogTraceMessage(string message, string? currentActivity = null, LogLevel logLevel = LogLevel.Trace) => LogMessage(message, currentActivity, logLevel);
}
