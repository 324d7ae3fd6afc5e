/*
 * A fallback executer that does no business work and only logs a fixed message.
 */
using System.Threading.Tasks;
using TALDAREN.Unit.RuntimeValue.Abstractions;
using TALDAREN.Unit.RuntimeValue.Models;
using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Implements;

/// <summary>
/// 默认的执行器，当方法标识不能通过AssemblyLoader找到对应的实现类时，使用这个
/// </summary>
internal class DefaultMethodExecuter : IMethodExecuter
{
    public string ExecuterName => "默认执行器";
    public string ExecuterDescription => "该执行器不会执行任何业务";

    /// <summary>
    /// If the stored item is not an IFlowLogger, the as-cast yields null and nothing is logged.
    /// </summary>
    public Task Execute(ProcessflowEventArgs args)
    {
        (args.DataItems["Flow_Logger"] as IFlowLogger)?.LogMessage("默认执行器");
        return Task.CompletedTask;
    }
}
