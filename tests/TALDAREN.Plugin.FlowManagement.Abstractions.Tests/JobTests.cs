/*
 * Runs one xUnit test per job against the flow-management abstractions, driving real flows through
 * the Host helper. Most tests build a Host, wire steps together with Host.Go, and run from a named
 * step. They then inspect the instance's step records, the data items, the published events, the
 * log sink or the shared metrics. Static settings such as the FlowLogger callbacks and DebugLogger
 * switches are set for one test and restored in finally or right after use. Together with the
 * assembly-wide ban on parallel tests, this keeps one test's settings from leaking into another.
 */
using System.Collections;
using System.Data;
using KissUtil.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Variables;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using TALDAREN.Plugin.FlowManagement.Abstractions.Implements;
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Plugin.MesSuite.Abstractions.Events;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using TALDAREN.Unit.RuntimeValue.Abstractions;
using Volo.Abp.Json;
using Xunit;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Tests;

/// <summary>JOBS.md 中每个任务一个测试</summary>
public class JobTests
{
    [Fact]
    public void J1_RegisterServices()
    {
        // A log manager is registered before TryAddFlowManagement. The test expects this
        // registration to survive, while the executer and the definition manager come out as the
        // defaults and the options callback adds exactly one extra property.
        var earlier = new EarlierFlowLogManager();
        var provider = new ServiceCollection()
            .AddSingleton<IFlowLogManager>(earlier)
            .TryAddFlowManagement(options => options.FlowDefinitionExtraProperties.Add(new ExtraProperty()))
            .BuildServiceProvider();

        Assert.Equal("默认执行器", provider.GetRequiredService<IMethodExecuter>().ExecuterName);
        Assert.IsType<DefaultFlowDefinitionManager>(provider.GetRequiredService<IFlowDefinitionManager>());
        Assert.Same(earlier, provider.GetRequiredService<IFlowLogManager>());
        Assert.Single(provider.GetRequiredService<IOptions<TALDARENPluginFlowManagementOptions>>().Value.FlowDefinitionExtraProperties);

        // With nothing registered beforehand and no options callback, the test expects the default
        // log manager and an empty extra-property list.
        var withoutSetup = new ServiceCollection().TryAddFlowManagement().BuildServiceProvider();
        Assert.IsType<DefaultFlowLogManager>(withoutSetup.GetRequiredService<IFlowLogManager>());
        Assert.Empty(withoutSetup.GetRequiredService<IOptions<TALDARENPluginFlowManagementOptions>>().Value.FlowDefinitionExtraProperties);
    }

    [Fact]
    public async Task J2_RunBusinessFlow()
    {
        var host = new Host();
        // The subscribers collect events from the host's local bus. Exactly one flow event (from
        // Start) and one delivery event (from A) are expected.
        var published = new List<ProcessFlowEto>();
        var deliveries = new List<ProductDeliveryEto>();
        host.EventBus.Subscribe<ProcessFlowEto>(e => { published.Add(e); return Task.CompletedTask; });
        host.EventBus.Subscribe<ProductDeliveryEto>(e => { deliveries.Add(e); return Task.CompletedTask; });
        var start = new BusinessActivity { Name = "Start", Alias = "S", PublishFlowEvent = true, EventSynchronous = true, StopwatchType = StopwatchType.Start };
        // This property is written to data items under its own name plus "_Value", giving the key
        // "结果_Value".
        start.ExtendedProperty.Add(new BusinessProperty { Name = "结果", Value = "OK", WriteIntoDataItems = true });
        // With FlowItemKey set, the value goes under "Lot_Value" instead of a key built from the
        // property name.
        start.ExtendedProperty.Add(new BusinessProperty { Name = "批次", Value = "B1", WriteIntoDataItems = true, FlowItemKey = "Lot" });
        // This property is not written to data items, so "备注_Value" is an unknown key and reads
        // back as null.
        start.ExtendedProperty.Add(new BusinessProperty { Name = "备注", Value = "x" });
        // The chain is Start -> A -> End. Host's first record already has TaskID 1, so Start and A
        // are expected to get TaskID and TaskSeq 2 and 3.
        var flow = host.Flow(start, new BusinessActivity { Name = "A", Alias = "A", PublishDeliveryEvent = true }, new EndActivity { Name = "End", Alias = "E" },
            Host.Go("Start", "A"), Host.Go("A", "End"));
        var phases = new List<string>();
        // Handlers on the flow record each phase for every step. The kernel returns a step name
        // only when a step waits or cannot exit. Here End shows "execute End" but no "exit End",
        // which is why RunAsync returns "End".
        flow.OnEnterAsync += (s, e) => { phases.Add("enter " + ((Activity)s).Name); return Task.CompletedTask; };
        flow.OnExecuteAsync += (s, e) => { phases.Add("execute " + ((Activity)s).Name); return Task.CompletedTask; };
        flow.OnExitAsync += (s, e) => { phases.Add("exit " + ((Activity)s).Name); return Task.CompletedTask; };
        var added = new List<FlowItem>();
        flow.TaskAdded += (s, e) => added.Add(((FlowItemEventArgs)e).FlowItemRow);

        Assert.Equal("End", await flow.RunAsync("Start"));

        // Only Start and A are checked here. The End record's status is checked in J3.
        var steps = flow.Instance.FlowItems.Where(i => i.TaskName is "Start" or "A").ToList();
        Assert.Equal(new[] { 2, 3 }, steps.Select(i => i.TaskID));
        Assert.Equal(new[] { 2, 3 }, steps.Select(i => i.TaskSeq));
        // Both steps stay on Host's root level "00" with key K and label L, and both end as
        // Finished.
        Assert.All(steps, i => Assert.Equal(("00", "K", "L", FlowItemStatus.Finished), (i.LevelCode, i.KeyInfo, i.KeyLabel, i.TaskStat)));
        Assert.Equal(flow.Instance.FlowItems.Skip(1), added);
        // Expected: ("OK", "B1"), read from keys "结果_Value" and "Lot_Value".
        Assert.Equal(("OK", "B1"), (flow.DataItems["结果_Value"], flow.DataItems["Lot_Value"]));
        Assert.Null(flow.DataItems["备注_Value"]);
        var published1 = Assert.Single(published);
        Assert.Equal("Start", published1.Name);
        // The event's FlowItems carries the same instance object under "FlowInstance", which is
        // the key behind DataItems.FlowInstance.
        Assert.Same(flow.Instance, published1.FlowItems["FlowInstance"]);
        Assert.Equal("A", Assert.Single(deliveries).Name);
        Assert.NotNull(flow.Instance.Stopwatch);
        Assert.Equal(new[] { "enter Start", "execute Start", "exit Start", "enter A", "execute A", "exit A", "enter End", "execute End" }, phases);
    }

    [Fact]
    public async Task J3_EndFlow()
    {
        var host = new Host();
        var flow = host.Flow(new BusinessActivity { Name = "Start", Alias = "S", StopwatchType = StopwatchType.Start },
            new EndActivity { Name = "End", Alias = "E", TaskDelay = 30 }, Host.Go("Start", "End"));
        // Renaming the process gives the metrics counter a name used by no other test. Its PinYin
        // label is the counter key.
        flow.Instance.ProcName = "终结线";
        // A record whose status is left at its default value, Running (0, below Completed), is
        // expected to be force-finished, with AutoFinish 1 and a finish time, when the flow ends.
        var open = new FlowItem { TaskID = 99, TaskName = "Open", EnableCalculate = 1 };
        flow.Instance.FlowItems.Add(open);
        // Attributes marked removeOnFinished are expected to be dropped at the end, on both the
        // instance and the first record. "keep" survives.
        flow.Instance.AddExtAttribute(1, "temp", 1, removeOnFinished: true);
        flow.Instance.AddExtAttribute(1, "keep", 2);
        flow.Instance.FlowItems[0].AddExtAttribute("temp", "x", removeOnFinished: true);
        // NeedTagChange "1" is expected to reach the reset handler once, as true.
        flow.DataItems["NeedTagChange"] = "1";
        var resets = new List<bool>();
        flow.OnResetEventAsync += needTagChange => { resets.Add(needTagChange); return Task.FromResult(true); };
        // Host.Metrics is static and shared by all tests, so the counter is read before the run
        // and the test only checks that it grew.
        var counted = Host.Metrics.Get(StringHelper.PinYin("终结线"));

        Assert.Equal("End", await flow.RunAsync("Start"));

        Assert.Equal(ProcessflowStatus.Finished, flow.Instance.FlowTag);
        Assert.NotNull(flow.Instance.EndTime);
        // The record that CurrentTaskId points to after the run is expected to be Completed.
        // Records still open end as ForceFinish instead.
        Assert.Equal(FlowItemStatus.Completed, flow.Instance.FlowItems.Single(i => i.TaskID == flow.CurrentTaskId).TaskStat);
        Assert.Equal((FlowItemStatus.ForceFinish, (short)1), (open.TaskStat, open.AutoFinish));
        Assert.NotNull(open.FinishTime);
        Assert.Equal(new[] { "keep" }, flow.Instance.ExtAttributes.Select(a => a.Key));
        Assert.Empty(flow.Instance.FlowItems[0].ItemExtAttributes);
        Assert.Equal(new[] { true }, resets);
        Assert.True(host.Logs.Has("总耗时"));
        Assert.True(Host.Metrics.Get(StringHelper.PinYin("终结线")) > counted);
    }

    [Fact]
    public async Task J4_RouteByConditions()
    {
        var host = new Host();
        // Table T has one row with Qty = 8. It reaches TableCondition through ApplicationData
        // under the path "T.Qty".
        var data = new DataSet();
        data.Tables.Add("T").Columns.Add("Qty", typeof(int));
        data.Tables["T"].Rows.Add(8);
        var steps = new[] { "P", "NotP", "Big", "Tbl", "Xml", "Chosen", "Other" }.Select(n => (object)new BusinessActivity { Name = n, Alias = n });
        // Transitions are tried in this order, and taken steps run in the same order. Qty is "8":
        // P holds (8 >= 5), NotP is its negation, Big fails (8 > 10), Tbl holds (table 8 > 5), and
        // Xml fails because the only node has ok='0'. Of the two choice transitions, only "Chosen"
        // is expected.
        var flow = host.Flow(steps.Prepend(new ProbeActivity { Name = "Start", Alias = "S", Choice = "Chosen" }).Concat(new object[]
        {
            Host.Go("Start", "P", new PropertyCondition { Parameter = "Qty", Operator = PropertyOperator.大于等于, Value = "5" }),
            Host.Go("Start", "NotP", new PropertyCondition { Parameter = "Qty", Operator = PropertyOperator.大于等于, Value = "5", NOT = true }),
            Host.Go("Start", "Big", new PropertyCondition { Parameter = "Qty", Operator = PropertyOperator.大于, Value = "10" }),
            Host.Go("Start", "Tbl", new TableCondition { PropertyName = "T.Qty", Operator = PropertyOperator.大于, Value = 5 }),
            Host.Go("Start", "Xml", new XMLCondition { Parameter = "Doc", XPath = "/r/i[@ok='1']" }),
            new ChoiceTransition("Start", "Chosen"),
            new ChoiceTransition("Start", "Other"),
        }).ToArray());
        // Qty is stored as text. Big is expected to be skipped, so the comparison must be numeric:
        // as strings, "8" sorts after "10".
        flow.DataItems["Qty"] = "8";
        flow.DataItems.ApplicationData = data;
        flow.DataItems["Doc"] = "<r><i ok='0'/></r>";

        await flow.RunAsync("Start");

        // Skip(1) leaves out Host's first record, which is also named "开始" but is not part of the
        // run.
        Assert.Equal(new[] { "Start", "P", "Tbl", "Chosen" }, flow.Instance.FlowItems.Skip(1).Select(i => i.TaskName));
    }

    [Fact]
    public async Task J5_ParallelBranches()
    {
        var host = new Host();
        // PS forks to A1 and A2, both branches lead to PE, and After follows PE.
        var flow = host.Flow(new ParallelStart { Name = "PS", Alias = "PS" }, new BusinessActivity { Name = "A1", Alias = "A1" },
            new BusinessActivity { Name = "A2", Alias = "A2" }, new ParallelEnd { Name = "PE", Alias = "PE" }, new BusinessActivity { Name = "After", Alias = "After" },
            Host.Go("PS", "A1"), Host.Go("PS", "A2"), Host.Go("A1", "PE"), Host.Go("A2", "PE"), Host.Go("PE", "After"));

        await flow.RunAsync("PS");

        FlowItem Item(string name) => flow.Instance.FlowItems.Single(i => i.TaskName == name);
        // The kernel gives branches the code "level-key:number", numbered from CurrentLevelMax +
        // 1. ":3" for A1 therefore means the start step reported 2 there, with one ParalleInfo
        // entry, "系统", as both key and label. Padding is the digit count of 2 + 2×1 = 4, which is
        // one digit, so no zeros are added.
        Assert.Equal(("00-系统:3", "系统", "系统"), (Item("A1").LevelCode, Item("A1").KeyInfo, Item("A1").KeyLabel));
        Assert.Equal("00-系统:4", Item("A2").LevelCode);
        // PE is expected to have a single record made after A2's record. The end step therefore
        // records once for both branches rather than once per arrival.
        Assert.True(Item("PE").TaskID > Item("A2").TaskID);
        // After PE, the kernel cuts the branch code back to its parent: "00-系统:4" becomes "00".
        // The root key K and label L are expected back as well.
        Assert.Equal(("00", "K", "L"), (Item("After").LevelCode, Item("After").KeyInfo, Item("After").KeyLabel));
    }

    [Fact]
    public async Task J6_SubflowStep()
    {
        var host = new Host();
        var sub = new SubflowActivity { Name = "Sub", Alias = "Sub" };
        var flow = host.Flow(new BusinessActivity { Name = "Start", Alias = "S" }, sub, new EndActivity { Name = "End", Alias = "E" },
            Host.Go("Start", "Sub"), Host.Go("Sub", "End"));
        flow.Instance.ProcName = "父流程";

        // The run stops at the subflow step, so End is not reached. The step takes the parent's
        // case id, process name and its own record's TaskID as its parent links.
        Assert.Equal("Sub", await flow.RunAsync("Start"));
        Assert.Equal(("1001", "父流程"), (sub.ParentCaseID, sub.ParentInstanceName));
        Assert.Equal(flow.Instance.FlowItems.First(i => i.TaskName == "Sub").TaskID, sub.ParentTask);
        Assert.DoesNotContain(flow.Instance.FlowItems, i => i.TaskName == "End");

        // Running again from "Sub" continues past it to End and finishes the instance.
        Assert.Equal("End", await flow.RunAsync("Sub"));
        Assert.Equal(ProcessflowStatus.Finished, flow.Instance.FlowTag);
    }

    /// <summary>
    /// The expected order places each action point against the flow's phase handlers. QueryEnter
    /// and Enter run before enter, Execute runs before execute, and QueryExit and Exit run between
    /// execute and exit. With a 50 ms delay, the Exit action is still expected to finish before
    /// exit.
    /// </summary>
    [Theory]
    [InlineData(ActivityAction.QueryEnter, "action enter execute exit")]
    [InlineData(ActivityAction.Enter, "action enter execute exit")]
    [InlineData(ActivityAction.Execute, "enter action execute exit")]
    [InlineData(ActivityAction.QueryExit, "enter execute action exit")]
    [InlineData(ActivityAction.Exit, "enter execute action exit")]
    [InlineData(ActivityAction.Exit, "enter execute action exit", 50)]
    public async Task J7_ActionStep(ActivityAction action, string moments, int delay = 0)
    {
        var host = new Host();
        var recorded = new List<string>();
        // A single step with no transitions, so the run ends at Act.
        var flow = host.Flow(new RecordingAction { Name = "Act", Alias = "Act", Action = action, Moments = recorded, Delay = delay });
        flow.OnEnterAsync += (s, e) => { recorded.Add("enter"); return Task.CompletedTask; };
        flow.OnExecuteAsync += (s, e) => { recorded.Add("execute"); return Task.CompletedTask; };
        flow.OnExitAsync += (s, e) => { recorded.Add("exit"); return Task.CompletedTask; };

        await flow.RunAsync("Act");

        Assert.Equal(moments, string.Join(" ", recorded));
    }

    [Fact]
    public void J8_ReadFlowContext()
    {
        var probe = new ProbeActivity { Name = "P", Alias = "P" };
        var flow = new Host().Flow(probe);
        flow.DataItems["key"] = "v";
        flow.DataItems["obj_Value"] = new { a = new { b = 5 } };
        flow.DataItems["list_Value"] = new List<object> { new { c = 1 }, new { c = 2 } };
        flow.DataItems["dict_Value"] = new Dictionary<string, object> { ["x"] = new { y = "z" } };

        // Plain keys are read as they are. Dotted paths then walk members of the stored value.
        Assert.Equal("v", probe.Read("key"));
        Assert.Equal(5, probe.Read("obj_Value.a.b"));
        // "[1]" indexes the list, picking the second element, whose c is 2.
        Assert.Equal(2, probe.Read("list_Value[1].c"));
        Assert.Equal("z", probe.Read("dict_Value.x.y"));
        Assert.Equal(new { b = 5 }, probe.ReadProperty("obj_Value.a"));
        // When an object is passed, the path is read from that object instead of from data items.
        // The first segment, "own", is expected to name the object itself.
        Assert.Equal(6, probe.ReadProperty("own.b", new { b = 6 }));
        Assert.Null(probe.ReadProperty("missing.a"));
        // "1" and "true" are expected to read as true and "0" as false. Any other text, such as
        // "yes", gives null rather than false.
        Assert.Equal(new bool?[] { true, false, true, null }, new[] { "1", "0", "true", "yes" }.Select(probe.ReadBool));
        // The suffix "_Value" is appended only when the key does not already end with it.
        Assert.Equal(new[] { "a_Value", "a_Value" }, new[] { "a", "a_Value" }.Select(probe.ToFlowItemKey));
    }

    [Fact]
    public void J9_FlowLogging()
    {
        var flow = new Host().Flow();
        var sink = new LogSink();
        var logger = new FlowLogger(sink, "Cat.J9", flow);
        var lines = new List<string>();
        // This static callback receives every line written through FlowLogger. It is cleared in
        // finally so later tests do not collect into this list.
        FlowLogger.OnLogFlowMessage = (category, message, level, f) => { lines.Add(message); return Task.CompletedTask; };
        try
        {
            logger.LogInformation("info");
            // Debug is off by default, so "debug-off" is expected to be dropped. Turning on
            // EnableDebugLog lets the next debug line through.
            logger.LogDebug("debug-off");
            logger.EnableDebugLog = true;
            logger.LogDebug("debug-on");
            logger.EnableDebugLog = false;
            // A DebugLogger entry for the logger's category enables trace output for that category
            // alone. It is removed right after use because the dictionary is static.
            FlowLogger.DebugLogger["Cat.J9"] = true;
            logger.LogTrace("trace-category");
            FlowLogger.DebugLogger.TryRemove("Cat.J9", out _);
            // The key "ALL" enables debug output for every category.
            FlowLogger.DebugLogger["ALL"] = true;
            logger.LogDebug("debug-all");
            FlowLogger.DebugLogger.TryRemove("ALL", out _);
            // The text is expected to be "[ProcessflowID] [ProcName]【实例=CaseId】->【step】message",
            // giving "[7] [装配线]【实例=1001】->【Step】msg " with Host's values.
            logger.LogMessage("msg", "Step", LogLevel.Warning);
        }
        finally
        {
            FlowLogger.OnLogFlowMessage = null;
        }

        Assert.Equal(new[] { "info", "debug-on", "trace-category", "debug-all", "[7] [装配线]【实例=1001】->【Step】msg " }, sink.Entries.Select(e => e.Message));
        Assert.Equal(5, lines.Count);
        // Each callback line is expected to start with a timestamp to the millisecond and a short
        // level name, such as [Info] or [Warn].
        Assert.Matches(@"^\[\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}\] \[Info\] info$", lines[0]);
        Assert.EndsWith("[Warn] [7] [装配线]【实例=1001】->【Step】msg ", lines[4]);
    }

    [Fact]
    public async Task J10_DeviceVariableListening()
    {
        var host = new Host();
        var flow = host.Flow();
        var cache = new VariableDataCache();
        var listener = new FlowVariableChannelListener(flow.Logger, cache);
        var seen = new List<string>();
        var traces = new List<string>();
        // The first handler throws. The test expects the failure to be logged and the second
        // handler still to run.
        listener.TagChanged += (s, e) => throw new InvalidOperationException("handler failed");
        listener.TagChanged += (s, e) => seen.Add($"{e.Changeds[0].Name}={e.Changeds[0].New.Value}");
        FlowLogger.OnLogTraceMessage = (category, message, level, f) => { traces.Add(message); return Task.CompletedTask; };
        try
        {
            // With waitListener true, SetValueAsync waits up to the 5 s timeout for the listener,
            // so seen is filled before the asserts run. The filter lets only "Temp" through to
            // this channel.
            var token = listener.CreateChannel("line", waitListener: true, timeout: TimeSpan.FromSeconds(5), variableFilter: new HashSet<string> { "Temp" });
            await cache.SetValueAsync("Temp", 25, dataQuality: 192);
            // "Other" is not in the filter, so this channel is not notified.
            await cache.SetValueAsync("Other", 1);
            // Disposing the token removes the channel, so the change to 30 is expected to go
            // unseen.
            token.Dispose();
            await cache.SetValueAsync("Temp", 30);
        }
        finally
        {
            FlowLogger.OnLogTraceMessage = null;
        }

        Assert.Equal(new[] { "Temp=25" }, seen);
        Assert.True(host.Logs.Has("[Listen] Temp=25，Quality=192"));
        Assert.Contains(traces, t => t.Contains("[Listen] Temp=25"));
        Assert.True(host.Logs.Has("handler failed"));
    }

    [Fact]
    public void J11_InstanceRecords()
    {
        var instance = new FlowInstance("1001") { StartTime = new DateTime(2026, 1, 1, 8, 0, 0) };
        instance.AddExtAttribute(3, "k", 5);
        // Adding the same key again for the same task is expected to replace the value, not to add
        // a second attribute.
        instance.AddExtAttribute(3, "k", "five");
        var attribute = Assert.Single(instance.ExtAttributes);
        Assert.Equal(("1001", 3, (object)"five"), (attribute.ProcID, attribute.TaskID, attribute.GetValue()));

        var item = new FlowItem { ProcID = "1001", TaskID = 4, StartTime = instance.StartTime };
        item.AddExtAttribute("g", Guid.Empty);
        // The key "g" is replaced again here, and the value type changes from Guid to decimal.
        item.AddExtAttribute("g", 2.5m);
        Assert.Equal(2.5m, Assert.Single(item.ItemExtAttributes).GetValue());

        instance.EndTime = instance.StartTime.AddSeconds(2);
        item.FinishTime = instance.StartTime.AddMilliseconds(1500);
        // Elapsed time is end minus start in milliseconds: 2 s gives 2000 and 1.5 s gives 1500.
        Assert.Equal((2000L, 1500L), (instance.ElapsedMilliseconds, item.ElapsedMilliseconds));
        Assert.EndsWith("1001", instance.GetTraceId().ToString());
    }

    [Fact]
    public void J12_HttpParameterModels()
    {
        var models = new HttpParameterModels<HttpBodyParameterModel>
        {
            new() { ParameterName = "name", ReadParameterName = "\"abc\"", DataType = FlowParameterDataType.String },
            new() { ParameterName = "count", ReadParameterName = "12", DataType = FlowParameterDataType.Int },
            new() { ParameterName = "ok", ReadParameterName = "true", DataType = FlowParameterDataType.Boolean },
            new() { ParameterName = "qty", ReadParameterName = "Qty_Value", DataType = FlowParameterDataType.Int },
            new() { ParameterName = " ", ReadParameterName = "1", DataType = FlowParameterDataType.Int },
        };
        var looked = new List<string>();

        // The callback is only asked for names that are not literals. It returns "7", which is
        // then converted to the row's data type.
        var values = models.ToDictionary(key => { looked.Add(key); return "7"; });

        // "\"abc\"" loses its quotes, and "12" and "true" become int and bool. "Qty_Value" is
        // looked up and gives 7. The row with the blank name " " is left out.
        Assert.Equal(new Dictionary<string, object> { ["name"] = "abc", ["count"] = 12, ["ok"] = true, ["qty"] = 7 }, values);
        Assert.Equal(new[] { "Qty_Value" }, looked);
        Assert.Equal(typeof(float), new HttpResponseParameterModel { DataType = FlowParameterDataType.Float }.Type);
    }

    [Fact]
    public void J13_ParameterVariableCollections()
    {
        var reads = new ReadParameterVariables();
        reads.Add(new ReadParameterVariable("Temp"));
        // A second "Temp" is expected to be ignored, leaving one entry.
        reads.Add(new ReadParameterVariable("Temp"));
        Assert.Same(reads[0], reads["TEMP"]);
        // Reading an unknown name is expected to create and add an entry. Temp plus Press makes
        // the count 2, and the lookup "TEMP" ignores case.
        Assert.Equal("Press", reads["Press"].VariableName);
        Assert.Equal(2, reads.Count);

        var writes = new WriteParameterVariables();
        writes.Add(new WriteParameterVariable("Valve", "1"));
        // The duplicate "Valve" is ignored, so the first value "1" stays. Reading "Pump" adds it,
        // making the count 2.
        writes.Add(new WriteParameterVariable("Valve", "2"));
        Assert.Equal("1", writes["VALVE"].WriteVariableValue);
        Assert.Equal("Pump", writes["Pump"].WriteVariableName);
        Assert.Equal(2, writes.Count);
    }

    [Fact]
    public void J14_ExportData()
    {
        var field = new FlowFieldModel { Name = "温度", Type = FlowFiledType.Variable, DisplayType = 2, IsReadOnly = true };
        // Expected: DisplayType 2 maps to "读写框", Variable to "变量", IsReadOnly true to "是", and
        // IsRequired false to an empty string.
        var data = field.GetExportData("装配线");
        Assert.Equal(new object[] { "读写框", "变量", "是", "", "装配线", "温度" },
            new[] { "DisplayTypeName", "TypeName", "IsReadOnlyName", "IsRequiredName", "FlowName", "Name" }.Select(k => data[k]));

        var ability = new FlowAbilityModel { Name = "速度", DefaultValue = 2 };
        ability.Options.Add(new FlowAbilityOptionModel { Name = "slow", Value = 1, Description = "Slow" });
        ability.Options.Add(new FlowAbilityOptionModel { Name = "fast", Value = 2, Description = "Fast" });
        // OptionsNames holds the options serialized as JSON. DefaultValueName is the description
        // of the option whose Value equals DefaultValue, so 2 gives "Fast".
        var export = ability.GetExportData("装配线", new SystemTextJsonSerializer());
        Assert.Equal("[{\"Name\":\"slow\",\"Value\":1,\"Description\":\"Slow\"},{\"Name\":\"fast\",\"Value\":2,\"Description\":\"Fast\"}]", export["OptionsNames"]);
        Assert.Equal(("Fast", "速度", "装配线"), (export["DefaultValueName"], export["Name"], export["FlowName"]));
    }

    [Fact]
    public void J15_KeysAndEnumerations()
    {
        var key = new FlowItemKey("k", "n", "d");
        Assert.Equal(("k", "n", "d", "String"), (key.Value, key.Name, key.Description, key.Type));
        // Generic types are expected to be written with short type names, nested, such as
        // "List<Nullable<Int32>>". Without a type, the key's Type is "String".
        Assert.Equal("Nullable<Int32>", new FlowItemKey("k", "n", type: typeof(int?)).Type);
        Assert.Equal("List<Nullable<Int32>>", new FlowItemKey("k", "n", type: typeof(List<int?>)).Type);
        Assert.Equal((10, "LabelPrint", "标签打印"), (FlowBusinessType.LabelPrint.Value, FlowBusinessType.LabelPrint.Name, FlowBusinessType.LabelPrint.Description));
        Assert.Equal((4, "打印机"), (FlowFiledType.Printer.Value, FlowFiledType.Printer.Description));
        Assert.Equal((3, "只读框"), (FlowFiledDisplayType.Text.Value, FlowFiledDisplayType.Text.Description));
    }

    [Fact]
    public void J16_TransitionOrdering()
    {
        var second = new SortableTransition("a", "b") { SortIndex = 2 };
        var first = new FiltrableTransition("a", "c") { SortIndex = 1 };
        var plain = new BusinessTransition("a", "d");
        var entries = new List<DictionaryEntry> { new(second.Sink, second), new(plain.Sink, plain), new(first.Sink, first) };

        // Expected order: a transition without SortIndex comes first, then transitions with
        // SortIndex in ascending order (1, then 2).
        entries.Sort(new SortableTransitionComparer());

        Assert.Equal(new Transition[] { plain, first, second }, entries.Select(e => e.Value));
        // CompareTo gives 1 against a plain transition and compares SortIndex values otherwise: 1
        // against 1 gives 0, and 1 against 2 gives -1.
        Assert.Equal((1, 0, -1), (first.CompareTo(plain), first.CompareTo(new SortableTransition { SortIndex = 1 }), first.CompareTo(second)));
    }

    [Fact]
    public async Task J17_DefaultServices()
    {
        var host = new Host();
        var flow = host.Flow();
        var executer = host.Services.GetRequiredService<IMethodExecuter>();
        // The default executer is expected to log its own name, "默认执行器".
        await executer.Execute(new ProcessflowEventArgs { DataItems = flow.DataItems });
        Assert.True(host.Logs.Has("默认执行器"));

        var definitions = host.Services.GetRequiredService<IFlowDefinitionManager>();
        // The default definition manager is expected to report 0 definitions and an empty list,
        // while lookups and request-based lists still return non-null objects.
        Assert.Equal(0, await definitions.GetCountAsync(new QueryDefinitionsRequest()));
        Assert.Empty(await definitions.GetListAsync());
        Assert.NotNull(await definitions.GetListAsync(new QueryDefinitionsRequest()));
        Assert.NotNull(await definitions.GetAsync(1, null));
        Assert.NotNull(await definitions.FindAsync(1, null));
        // Clearing the cache and inserting a flow log only need to finish without throwing.
        await definitions.ClearCacheAsync();
        await host.Services.GetRequiredService<IFlowLogManager>().InsertFlowLogAsync("装配线", null, "user", "control", "remark");
    }
}
