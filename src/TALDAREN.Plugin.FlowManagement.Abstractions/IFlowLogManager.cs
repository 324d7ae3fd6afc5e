/*
 * Defines where flow log entries go. Both overloads end in the full InsertFlowLogAsync, whose
 * default body does nothing, so entries are lost unless an implementation overrides it.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    public interface IFlowLogManager
    {
        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="flowName"></param>
        /// <param name="workSectionName"></param>
        /// <param name="workStationName"></param>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="controlName"></param>
        /// <param name="remark"></param>
        /// <param name="extraProperties"></param>
        /// <returns></returns>
        Task InsertFlowLogAsync(string flowName, string? workSectionName, string? workStationName, Guid? userId, string? userName, string? controlName, string? remark, Dictionary<string, object?>? extraProperties = null) => Task.CompletedTask;


        /// <summary>
        /// This overload is for callers without a work section or station. It passes both as null
        /// and keeps the other arguments in order, so overriding only the full overload covers
        /// both.
        /// </summary>
        Task InsertFlowLogAsync(string flowName, Guid? userId, string? userName, string? controlName, string? remark, Dictionary<string, object?>? extraProperties = null) => InsertFlowLogAsync(flowName, null, null, userId, userName, controlName, remark, extraProperties);
    }
}
