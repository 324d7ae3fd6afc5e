using System.Collections.Generic;
using System.Threading.Tasks;
using TALDAREN.Unit.RuntimeValue.Models;
using System.Threading;

namespace TALDAREN.Plugin.FlowManagement.Abstractions;

/// <summary>
/// 设备变量服务
/// </summary>
public interface IFlowVariableService
{
    #region 变量读取

    /// <summary>
    /// 读取变量
    /// </summary>
    /// <param name="currentActivity">当前活动，用于找到设备,readRetryCount&gt;=1时才可取消</param>
    /// <param name="varName">变量名</param>
    /// <param name="readRetryCount">读取重试次数</param>
    /// <param name="readRetryDelay">读取重试间隔</param>
    /// <param name="traceId">指定跟踪Id,一般使用当前流程Id</param>
    Task<IVariableValue> ReadValueAsync(SYC.Flow.Kernel.Activity currentActivity, string varName, int readRetryCount = 0, int readRetryDelay = 0, System.Guid? traceId = null);

    /// <summary>
    /// 读取变量
    /// </summary>
    /// <param name="currentActivity">当前活动，用于找到设备,readRetryCount&gt;=1时才可取消</param>
    /// <param name="varNames">变量名集合</param>
    /// <param name="readRetryCount">读取重试次数</param>
    /// <param name="readRetryDelay">读取重试间隔</param>
    /// <param name="traceId">指定跟踪Id,一般使用当前流程Id</param>
    Task<IReadOnlyDictionary<string, IVariableValue>> ReadValueAsync(SYC.Flow.Kernel.Activity currentActivity, IReadOnlyList<string> varNames, int readRetryCount = 0, int readRetryDelay = 0, System.Guid? traceId = null);

    #endregion

    #region 变量写入

    /// <summary>
    /// 写入单个变量
    /// </summary>
    /// <param name="currentActivity">当前活动，用于找到设备,writeRetryCount&gt;=1时才可取消</param>
    /// <param name="varName">变量名</param>
    /// <param name="varValue">变量值</param>
    /// <param name="cancellationToken">取消令牌，用于支持重试中取消写入</param>
    /// <param name="writeRetryCount">读取重试次数</param>
    /// <param name="writeRetryDelay">读取重试间隔</param>
    /// <param name="traceId">指定跟踪Id,一般使用当前流程Id</param>
    /// <returns>写入成功返回true，失败返回false</returns>
    Task<bool> WriteValueAsync(SYC.Flow.Kernel.Activity currentActivity, string varName, object varValue, CancellationToken cancellationToken,
        int writeRetryCount = 0, int writeRetryDelay = 0, System.Guid? traceId = null);

    /// <summary>
    /// 写入多个变量
    /// </summary>
    /// <param name="currentActivity">当前活动，用于找到设备,writeRetryCount&gt;=1时才可取消</param>
    /// <param name="valueMaps">变量名-变量值</param>
    /// <param name="cancellationToken">取消令牌，用于支持重试中取消写入</param>
    /// <param name="writeRetryCount">写入重试次数</param>
    /// <param name="writeRetryDelay">写入重试间隔</param>
    /// <param name="traceId">指定跟踪Id,一般使用当前流程Id</param>
    /// <returns>写入成功返回true，失败返回false</returns>
    /// <remarks>建议使用此方法写入，允许变量属于不同设备，系统会做分组再创建设备写入</remarks>
    Task WriteValueAsync(SYC.Flow.Kernel.Activity currentActivity, Dictionary<string, object> valueMaps, CancellationToken cancellationToken,
        int writeRetryCount = 0, int writeRetryDelay = 0, System.Guid? traceId = null);

    /// <summary>
    /// 写入多个变量
    /// </summary>
    /// <param name="currentActivity">当前活动，用于找到设备,writeRetryCount&gt;=1时才可取消</param>
    /// <param name="valueMaps">变量名-变量值</param>
    /// <param name="writeRetryCount">写入重试次数</param>
    /// <param name="writeRetryDelay">写入重试间隔</param>
    /// <param name="traceId">指定跟踪Id,一般使用当前流程Id</param>
    /// <returns>写入成功返回true，失败返回false</returns>
    /// <remarks>建议使用此方法写入，允许变量属于不同设备，系统会做分组再创建设备写入</remarks>

    Task WriteValueAsync(SYC.Flow.Kernel.Activity currentActivity, Dictionary<string, object> valueMaps,
        int writeRetryCount = 0, int writeRetryDelay = 0, System.Guid? traceId = null)
    {
        // Passes CancellationToken.None, so a write started through this overload cannot be
        // cancelled while it retries. Use the overload that takes a token when retries must stop
        // on cancellation.
        return WriteValueAsync(currentActivity, valueMaps, System.Threading.CancellationToken.None, writeRetryCount, writeRetryDelay, traceId);
    }


    /// <summary>
    /// Same inputs as the multi-variable write, but the outcome comes back as a bool: true on
    /// success, false on failure. The plain Task overload gives no outcome.
    /// </summary>
    Task<bool> WriteValueWithResultAsync(SYC.Flow.Kernel.Activity currentActivity, Dictionary<string, object> valueMaps, CancellationToken cancellationToken,
        int writeRetryCount = 0, int writeRetryDelay = 0, System.Guid? traceId = null);


    Task<bool> WriteValueWithResultAsync(SYC.Flow.Kernel.Activity currentActivity, Dictionary<string, object> valueMaps,
        int writeRetryCount = 0, int writeRetryDelay = 0, System.Guid? traceId = null)
    {
        // This overload also uses CancellationToken.None, so retries cannot be cancelled here.
        // Pass a token through the overload above when they must stop early.
        return WriteValueWithResultAsync(currentActivity, valueMaps, System.Threading.CancellationToken.None, writeRetryCount, writeRetryDelay, traceId);
    }

    #endregion
}
