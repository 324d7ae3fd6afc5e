/*
 * Receives batches of variable changes from a variable data cache channel and passes them on to
 * TagChanged subscribers. CreateChannel registers this listener with the cache once and keeps the
 * variable filter. RunAsync, called for each batch, logs the new value and quality of each
 * filtered variable through the flow logger, then runs the handlers.
 */
using TALDAREN.Unit.RuntimeValue.Abstractions;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;

/// <summary>
/// 流程变量通道监听
/// </summary>
public class FlowVariableChannelListener : IVariableChannelListener
{
    private readonly ILogger _logger;
    private readonly IVariableDataCache _variableDataCache;
    /// <summary>
    /// Set only by the first CreateChannel call; while it is null RunAsync writes no Listen
    /// entries.
    /// </summary>
    private HashSet<string> _variableFilter;

    public FlowVariableChannelListener(ILogger logger, IVariableDataCache variableDataCache)
    {
        _logger = logger;
        _variableDataCache = variableDataCache;
    }

    public IDisposable Token { get; private set; }

    /// <summary>
    /// 变量改变通知事件
    /// </summary>
    public event EventHandler<TagChangedEventArgs> TagChanged;

    public Task RunAsync(TagChangedEventArgs args, CancellationToken token)
    {
        // 变量过滤
        if (_variableFilter != null)
        {
            // Listen logging needs both a filter and an IFlowLogger; a plain ILogger records
            // nothing at this step.
            if (_logger is IFlowLogger flowLogger)
            {
                foreach (var item in args.Changeds)
                {
                    if (_variableFilter.Contains(item.Name))
                    {
                        flowLogger.LogPressMessage("Listen", $"{item.Name}={item.New?.Value}", item.New?.DataQuality?.ToString(), args.TraceId?.ToString(), LogLevel.Information);
                    }
                }
            }
        }

        // 触发通知
        if (TagChanged != null)
        {
            // Handlers are invoked one at a time so that an exception in one is logged and the
            // others still run. DynamicInvoke wraps such exceptions in TargetInvocationException,
            // and the flow logger's detail dump expands its inner exception.
            var events = TagChanged.GetInvocationList();
            foreach (var item in events)
            {
                try
                {
                    item.DynamicInvoke(this, args);
                }
                catch (Exception ex)
                {
                    if (_logger is IFlowLogger flowLogger)
                    {
                        flowLogger.LogExceptionMessage(ex, null, LogLevel.Critical);
                    }
                    else
                    {
                        _logger?.LogException(ex);
                    }
                }
            }
        }
        // Completes synchronously and does not check the cancellation token.
        return Task.CompletedTask;
    }

    /// <summary>
    /// 创建变更改变信息通道
    /// </summary>
    /// <param name="name">通道名称</param>
    /// <param name="waitListener">是否等待所有监听者执行</param>
    /// <param name="timeout">超时时间</param>
    /// <param name="variableFilter">变量过滤器</param>
    /// <returns></returns>
    public IDisposable CreateChannel(string name, bool waitListener, TimeSpan timeout, HashSet<string> variableFilter)
    {
        if (this.Token == null)
        {
            _variableFilter = variableFilter;
        }
        // Later calls return the first token unchanged and ignore their name, timeout and filter
        // arguments.
        return this.Token ??= _variableDataCache.CreateChannel(name, this, waitListener: waitListener, timeout: timeout, variableFilter: variableFilter);
    }
}
