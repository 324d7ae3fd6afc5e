/*
 * A provider surface whose members all default to no-ops: InitAsync returns an empty processor
 * list and the enter, execute and exit hooks complete at once, so implementers override only what
 * they need.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions;

/// <summary>
/// 流程提供器接口，监听信号事件，执行方法
/// 当监听器需要对信号类型或者方法提供额外的东西时，可以创建该类，并使用容器注入，框架会自动调用该类，否则请使用通用方式配置流程监听和方法类型
/// </summary>
public interface IFlowInstanceProvider
{
    /// <summary>
    /// The service provider is handed in so an implementation can resolve its dependencies while
    /// building its processors.
    /// </summary>
    Task<List<FlowProcessor>> InitAsync(System.IServiceProvider serviceProvider) => Task.FromResult(new List<FlowProcessor>());
    Task OnEnterAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
    Task OnExecuteAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
    Task OnExitAsync(FlowProcessor flowProcessor, object sender, System.EventArgs args) => Task.CompletedTask;
}
