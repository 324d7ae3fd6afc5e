/*
 * Test doubles for flow steps. ProbeActivity counts its runs, can throw or write a choice to dq,
 * and exposes protected context readers. RecordingAction waits, records "action", then can fail.
 * FriendlyException carries user-facing details.
 */
using SYC.Flow.Kernel;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys;
using Volo.Abp;
using Volo.Abp.ExceptionHandling;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Tests;

/// <summary>调用方自己的业务步骤：记录业务处理，可抛错或写入选择结果，并读出流程上下文</summary>
public class ProbeActivity : BusinessActivity
{
    public int Processed { get; private set; }
    public Exception Throw { get; set; }
    public string Choice { get; set; }

    public override Task ProcessAsync(ProcessflowEventArgs e)
    {
        // The count rises before the throw check, so failing runs are counted too.
        Processed++;
        if (Throw != null)
            throw Throw;
        // When Throw is set, the method exits by throwing and Choice is never written.
        if (Choice != null)
            dq.Choice = Choice;
        return Task.CompletedTask;
    }

    public object Read(string key) => GetFlowItemValue(key);
    public object ReadProperty(string propertyName, object appData = null) => GetPropertyValue(appData, propertyName);
    public bool? ReadBool(object input) => ToBoolOrNull(input);
}

/// <summary>调用方自己的动作步骤</summary>
public class RecordingAction : ActionActivity
{
    public List<string> Moments { get; set; }
    public bool Fail { get; set; }
    public int Delay { get; set; }

    protected override async Task ExecuteActionAsync(ProcessflowEventArgs args)
    {
        // Delay is in milliseconds.
        await Task.Delay(Delay);
        // Moments must be assigned before the step runs. The entry is added before Fail is
        // checked, so a failing run still records "action".
        Moments.Add("action");
        if (Fail)
            throw new InvalidOperationException("action failed");
    }
}

public class FriendlyException(string message, string details, Exception inner = null) : Exception(message, inner), IUserFriendlyException, IHasErrorDetails
{
    public string Details { get; } = details;
}

public class EarlierFlowLogManager : IFlowLogManager { }
