using System.Threading.Tasks;
using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    /// <summary>
    /// 方法执行器接口
    /// </summary>
    public interface IMethodExecuter
    {
        /// <summary>
        /// 执行器名称
        /// </summary>
        string ExecuterName { get; }

        /// <summary>
        /// 执行器描述
        /// </summary>
        string ExecuterDescription { get; }

        /// <summary>
        /// 异步执行方法
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        Task Execute(ProcessflowEventArgs args);
    }
}
