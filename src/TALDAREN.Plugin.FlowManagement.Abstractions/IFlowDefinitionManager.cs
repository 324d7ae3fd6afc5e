using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    /// <summary>
    /// 流程定义查询服务
    /// </summary>
    public interface IFlowDefinitionManager
    {
        /// <summary>
        /// 获取总数量
        /// </summary>
        /// <param name="input"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<long> GetCountAsync(QueryDefinitionsRequest input, CancellationToken cancellationToken = default) => Task.FromResult(0L);
        /// <summary>
        /// 获取流程定义列表
        /// </summary>
        /// <param name="includeDetails">是否包含引用的字段，方法，信号，接口等的详细信息</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<List<FlowDefinitionModel>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default) => Task.FromResult(new List<FlowDefinitionModel>());
        /// <summary>
        /// 获取流程定义列表分页
        /// </summary>
        /// <param name="input">查询请求</param>
        /// <param name="includeDetails">是否包含引用的字段，方法，信号，接口等的详细信息</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<PagedResult<FlowDefinitionModel>> GetListAsync(QueryDefinitionsRequest input, bool includeDetails = false, CancellationToken cancellationToken = default) => Task.FromResult(new PagedResult<FlowDefinitionModel>());

        /// <summary>
        /// 通过定义类型和版本获取流程定义
        /// </summary>
        /// <param name="type"></param>
        /// <param name="version"></param>
        /// <param name="includeDetails">是否包含引用的字段，方法，信号，接口等的详细信息</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<FlowDefinitionModel> GetAsync(int type, int? version, bool includeDetails = true, CancellationToken cancellationToken = default) => Task.FromResult(new FlowDefinitionModel());

        /// <summary>
        /// 查找/初始化并返回流程定义
        /// 如果未找到定义，尝试使用扩展代码配置的流程定义
        /// 找到则直接返回，否则从数据库查找并返回，如果数据库还没有该定义则创建写到数据库
        /// 扩展服务需要实现IDynamicFlowDefinitionProvider 接口并注入到容器
        /// </summary>
        /// <param name="type"></param>
        /// <param name="version"></param>
        /// <param name="includeDetails"></param>
        /// <param name="initLocalization"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<FlowDefinitionModel> FindAsync(int type, int? version, bool includeDetails = true, bool initLocalization = false, CancellationToken cancellationToken = default) => Task.FromResult(new FlowDefinitionModel());

        /// <summary>
        /// Every member of this interface has a default body that returns zero, an empty list, an
        /// empty page or a new empty model, never null. An implementer overrides only what it
        /// supports. This one completes at once and clears nothing unless overridden.
        /// </summary>
        Task ClearCacheAsync() => Task.CompletedTask;
    }
}
