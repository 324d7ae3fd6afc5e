/*
 * Offers enter, execute and exit hooks that complete immediately by default. Each receives the
 * FlowProcessor in play plus the sender and event arguments, so implementers override just the
 * stages they handle.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions;

/// <summary>
/// 流程执行器，当监听器需要对信号类型或者方法提供额外的东西时，可以创建该类，并使用容器注入，框架会自动调用该类，否则请使用通用方式配置流程监听和方法类型
/// </summary>
public interface IFlowProcessor
{
    Task OnEnterAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
    Task OnExecuteAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
    Task OnExitAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
}
