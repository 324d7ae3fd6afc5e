using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    /// <summary>
    /// Service for listing, starting, moving, resetting and cancelling flows. Both
    /// GetFlowStateAsync overloads return a bare int rather than an enum: 0 Stopped, 1 Starting, 2
    /// Running, 3 Stopping. Callers compare against these numbers, so the mapping must stay in step
    /// with the implementation. Flows are addressed by string procId and by int taskId when moving
    /// to a node. The userChoice overload of RunAsync carries a conditional transition expression.
    /// </summary>
    public interface IFlowInstanceService
    {

        /// <summary>
        /// 获取流程
        /// </summary>
        /// <param name="procName"></param>
        /// <returns></returns>
        Task<List<FlowProcessor>> GetFlowProcessorsAsync(string? procName = null);

        /// <summary>
        /// 启动流程(批量)
        /// </summary>
        /// <returns></returns>
        Task StartAsync(List<FlowProcessor> flows);

        /// <summary>
        /// 启动流程
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="flowInstance"></param>
        /// <returns></returns>
        Task StartAsync(FlowProcessor flow, FlowInstance? flowInstance = null);

        /// <summary>
        /// 流程走到某个指定节点
        /// </summary>
        /// <param name="procId">流程id</param>
        /// <param name="taskId"></param>
        /// <returns></returns>
        Task RunAsync(string procId, int taskId);

        /// <summary>
        /// 流程走到某个指定节点
        /// </summary>
        /// <param name="procId">流程id</param>
        /// <param name="taskId"></param>
        /// <param name="userChoice">条件流程转移表达式</param>
        /// <returns></returns>
        Task RunAsync(string procId, int taskId, string userChoice);

        /// <summary>
        /// 重置流程
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="flowProcessors"></param>
        /// <returns></returns>
        Task ResetAsync(string? procName = null, List<FlowProcessor>? flowProcessors = null);

        /// <summary>
        /// 取消流程
        /// </summary>
        /// <param name="procName"></param>
        /// <returns></returns>
        Task CancelAsync(string? procName = null);

        /// <summary>
        /// 获取流程类型的运行状态(0：Stopped、1：Starting、2：Running、3：Stopping)
        /// </summary>
        /// <param name="flowType"></param>
        /// <returns></returns>
        Task<int> GetFlowStateAsync(int flowType);

        /// <summary>
        /// 获取流程状态(0：Stopped、1：Starting、2：Running、3：Stopping)
        /// </summary>
        /// <param name="procName"></param>
        /// <returns></returns>
        Task<int> GetFlowStateAsync(string procName);
    }
}
