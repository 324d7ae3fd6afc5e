// 示例：替宿主（MES 平台）完成一次流程运行——注册服务，组装并校验流程，像宿主一样建立流程实例，运行后打印结果。
// 用到的内核、事件总线与性能计数都是 stubs/ 中的替身。
using KissUtil.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using TALDAREN.Plugin.MesSuite.Abstractions;
using TALDAREN.Plugin.MesSuite.Abstractions.Events;
using Volo.Abp.EventBus.Local;

// Plays the MES host for one flow run. It takes the test result as its only argument and registers
// a local event bus, in-memory metrics and the flow-management services in a DI container. It then
// builds and validates a scan step that branches on that result to pass or repair, and then to an
// end step. Finally it seeds the instance with its first track item, runs from the scan step and
// prints the track, instance state and timing; exit code 1 means wrong usage, 2 an invalid
// definition.
if (args.Length != 1)
{
    Console.Error.WriteLine("用法: dotnet run --project examples/FlowHost -- <测试结果，如 OK 或 NG>");
    return 1;
}

// 宿主的服务
var eventBus = new LocalEventBus();
// Prints each ProcessFlowEto published on this bus; the scan step below is the one marked
// PublishFlowEvent.
eventBus.Subscribe<ProcessFlowEto>(e =>
{
    Console.WriteLine($"流程事件: 步骤={e.Name}，流程上下文项数={e.FlowItems.Count}");
    return Task.CompletedTask;
});
var metrics = new InMemoryLmesMetrics();
var services = new ServiceCollection()
    .AddLogging(logging => logging.AddSimpleConsole(options => options.SingleLine = true))
    .AddSingleton<ILocalEventBus>(eventBus)
    .AddSingleton<ILmesMetrics>(metrics)
    .TryAddFlowManagement();
var provider = services.BuildServiceProvider();

// 流程定义：扫码 -> (测试结果 等于 OK) 合格入库 / (不等于 OK) 不良返修 -> 结束
var scan = new BusinessActivity { Name = "扫码", Alias = "Scan", PublishFlowEvent = true, EventSynchronous = true, StopwatchType = StopwatchType.Start };
// The command-line result becomes the value the transitions test under the parameter "测试结果_Value".
// For example, "OK" satisfies only the 等于 condition and leads to 合格入库, while "NG" or any other
// text leads to 不良返修.
scan.ExtendedProperty.Add(new BusinessProperty { Name = "测试结果", Value = args[0], WriteIntoDataItems = true });
var builder = new ProcessflowBuilder()
    .AddActivity(scan)
    .AddActivity(new BusinessActivity { Name = "合格入库", Alias = "Pass" })
    .AddActivity(new BusinessActivity { Name = "不良返修", Alias = "Repair" })
    .AddActivity(new EndActivity { Name = "结束", Alias = "End" })
    .AddTransition(new BusinessTransition("扫码", "合格入库") { Condition = new PropertyCondition { Parameter = "测试结果_Value", Operator = PropertyOperator.等于, Value = "OK" } })
    .AddTransition(new BusinessTransition("扫码", "不良返修") { Condition = new PropertyCondition { Parameter = "测试结果_Value", Operator = PropertyOperator.不等于, Value = "OK" } })
    .AddTransition(new BusinessTransition("合格入库", "结束"))
    .AddTransition(new BusinessTransition("不良返修", "结束"));
// Any failure stops the example with exit code 2 before an instance is created or anything runs.
var failures = builder.Validate();
if (failures.Count > 0)
{
    failures.ForEach(f => Console.Error.WriteLine($"流程定义无效: {f.Error.Message}"));
    return 2;
}

// 流程实例，第一个步骤记录由宿主建立
var flow = new BusinessProcessflow(builder) { Name = "装配线", CaseId = "1001" };
var instance = new FlowInstance("1001") { ProcName = "装配线", ProcessflowID = 1, StartTime = DateTime.Now };
// The first track item uses TaskID 1 and TaskSeq 1, and the next three lines copy those numbers
// into the instance counters and the flow's current task so all three agree.
var first = new FlowItem { ProcID = instance.ProcID, TaskID = 1, TaskSeq = 1, TaskName = "开始", LevelCode = "00", StartTime = DateTime.Now };
instance.FlowItems.Add(first);
instance.FlowItemNewTask = first.TaskID;
instance.FlowItemNewSeq = first.TaskSeq;
flow.CurrentTaskId = first.TaskID;
// The provider, instance, track and logger reach the running flow only through these DataItems
// entries.
flow.DataItems["IServiceProvider"] = provider;
flow.DataItems.FlowInstance = instance;
flow.DataItems.FlowTrack = instance.FlowItems;
flow.DataItems["CurrentTask"] = first.TaskID;
flow.DataItems["Flow_Logger"] = flow.Logger;
flow.OnResetEventAsync += needTagChange =>
{
    Console.WriteLine($"流程重置: NeedTagChange={needTagChange}");
    return Task.FromResult(true);
};

// Starts the run at the scan step by its name and keeps where it stopped for printing.
var rest = await flow.RunAsync(scan.Name);
// Disposed before printing, so the output below reads the instance and the metrics object
// directly, not through the provider.
provider.Dispose();

Console.WriteLine($"运行停在: {rest}");
foreach (var item in instance.FlowItems)
{
    Console.WriteLine($"  TaskID={item.TaskID} TaskName={item.TaskName} LevelCode={item.LevelCode} TaskStat={item.TaskStat}");
}
Console.WriteLine($"实例状态: {instance.FlowTag}");
// The metric key is the pinyin of the process name, so the same conversion is applied when reading
// it.
Console.WriteLine($"性能计数 {StringHelper.PinYin(instance.ProcName)} = {metrics.Get(StringHelper.PinYin(instance.ProcName))} ms");
return 0;
