/*
 * Pins down how flow conditions (property, table, XML, choice) evaluate against a flow's data
 * items, how the NOT flag inverts a result, and how labels and expressions are rendered. Small
 * flows are then driven through RunAsync to check step behaviour: disabled steps, thrown errors,
 * refused entry, stopwatch control, delays, failing actions, end steps and a first-entry parallel
 * join. The remaining tests cover property-path reading, exception logging with its metric, a
 * variable-channel listener, extended attribute storage, trace ids and HTTP parameter conversion.
 * Each test builds its own Host and flow, so the only state shared between tests is the static
 * FlowExceptions dictionary and the Flow_Exception counter, which are cleared or read as a
 * baseline first.
 */
using System.Data;
using System.Diagnostics;
using System.Xml;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Activitys;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Unit.RuntimeValue.Abstractions;
using Volo.Abp;
using Xunit;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Tests;

/// <summary>任务所依赖的规则、分支与错误路径</summary>
public class RuleTests
{
    /// <summary>
    /// Target object for property paths; the comparisons below rely on its defaults of 3, 2.5 and
    /// true.
    /// </summary>
    public class Sample
    {
        public int Count { get; set; } = 3;
        public float Ratio { get; set; } = 2.5f;
        public bool Flag { get; set; } = true;
    }

    /// <summary>
    /// Each row gives the item value, operator, constant, compared property path and expected
    /// result. The rows show that equal ignores case ("OK" vs "ok") and that "IsNullOrWhiteSpace"
    /// and "null" act as special constants. A null constant with a PropertyToCompare reads the
    /// right side from another item, e.g. "10" &gt; Other.Count (3).
    /// </summary>
    [Theory]
    [InlineData("OK", PropertyOperator.等于, "ok", null, true)]
    [InlineData("NG", PropertyOperator.不等于, "OK", null, true)]
    [InlineData("OK", PropertyOperator.不等于, "OK", null, false)]
    [InlineData("8", PropertyOperator.大于, "5", null, true)]
    [InlineData("5", PropertyOperator.大于等于, "5", null, true)]
    [InlineData("3", PropertyOperator.小于, "5", null, true)]
    [InlineData("5", PropertyOperator.小于等于, "5", null, true)]
    [InlineData("abcdef", PropertyOperator.包含, "CD", null, true)]
    [InlineData(" ", PropertyOperator.等于, "IsNullOrWhiteSpace", null, true)]
    [InlineData(null, PropertyOperator.等于, "null", null, true)]
    [InlineData(null, PropertyOperator.不等于, "x", null, true)]
    [InlineData("10", PropertyOperator.大于, null, "Other.Count", true)]
    [InlineData("3.5", PropertyOperator.大于, null, "Other.Ratio", true)]
    [InlineData("True", PropertyOperator.等于, null, "Other.Flag", true)]
    public void PropertyCondition_ComparesByOperator(string value, PropertyOperator op, string constant, string propertyToCompare, bool holds)
    {
        // "Other" holds a Sample, so "Other.Count", "Other.Ratio" and "Other.Flag" resolve to 3,
        // 2.5 and true.
        var items = new DataItemCollection { ["Value"] = value, ["Other"] = new Sample() };
        var condition = new PropertyCondition { Parameter = "Value", Operator = op, Value = constant, PropertyToCompare = propertyToCompare };
        var args = new ProcessflowEventArgs { DataItems = items };

        Assert.Equal(holds ? ConditionResult.Valid : ConditionResult.Invalid, condition.Eval(args));
        // Flipping NOT on the same instance must swap Valid and Invalid, so each row checks both
        // polarities.
        condition.NOT = true;
        Assert.Equal(holds ? ConditionResult.Invalid : ConditionResult.Valid, condition.Eval(args));
    }

    [Fact]
    public void PropertyCondition_ReadsPropertiesOfApplicationData()
    {
        // ApplicationData and the "Limit" item are both Samples with Count 3 and Ratio 2.5.
        var args = new ProcessflowEventArgs { DataItems = new DataItemCollection { ApplicationData = new Sample(), ["Limit"] = new Sample { Count = 3 } } };

        // An empty Parameter reads the property from ApplicationData; with no Operator set, Count
        // 3 matches "3".
        Assert.Equal(ConditionResult.Valid, new PropertyCondition { Parameter = "", Property = "Count", Value = "3" }.Eval(args));
        Assert.Equal(ConditionResult.Valid, new PropertyCondition { Parameter = "", Property = "Count", Operator = PropertyOperator.大于, Value = "2" }.Eval(args));
        // Both sides resolve to Count, 3 against 3, so the default comparison holds.
        Assert.Equal(ConditionResult.Valid, new PropertyCondition { Property = "Count", PropertyToCompare = "Count" }.Eval(args));
        // Limit.Count 3 against Ratio 2.5, so greater-than holds.
        Assert.Equal(ConditionResult.Valid, new PropertyCondition { Parameter = "Limit", Property = "Count", Operator = PropertyOperator.大于, PropertyToCompare = "Ratio" }.Eval(args));
    }

    [Fact]
    public void TableCondition_ComparesRowsAndRefusesNullWithOtherOperators()
    {
        // One name contains a single quote, to check it is matched literally; the other row's name
        // is null and feeds the null comparisons.
        var data = new DataSet();
        var table = data.Tables.Add("T");
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Qty", typeof(int));
        table.Rows.Add("a'b", 1);
        table.Rows.Add(null, 2);
        var args = new ProcessflowEventArgs { DataItems = new DataItemCollection { ApplicationData = data } };
        // A fresh condition per call keeps NOT from one assertion out of the next.
        ConditionResult Eval(string name, PropertyOperator op, object value, bool not = false) =>
            new TableCondition { PropertyName = name, Operator = op, Value = value, NOT = not }.Eval(args);

        // The "null" constant is recognised in any case ("null" and "NULL") with Equal and
        // NoEqual.
        Assert.Equal(ConditionResult.Valid, Eval("T.Name", PropertyOperator.Equal, "null"));
        Assert.Equal(ConditionResult.Valid, Eval("T.Name", PropertyOperator.NoEqual, "NULL"));
        Assert.Equal(ConditionResult.Valid, Eval("T.Name", PropertyOperator.等于, "a'b"));
        Assert.Equal(ConditionResult.Valid, Eval("T.Name", PropertyOperator.包含, "'"));
        Assert.Equal(ConditionResult.Valid, Eval("T.Qty", PropertyOperator.小于, 2));
        Assert.Equal(ConditionResult.Invalid, Eval("T.Qty", PropertyOperator.大于, 0));
        Assert.Equal(ConditionResult.Valid, Eval("T.Qty", PropertyOperator.大于, 5, not: true));
        // A "null" constant with any operator other than equal or not-equal throws, and the
        // message states that limit.
        Assert.Contains("Null值只支持等于或不等于操作", Assert.Throws<Exception>(() => Eval("T.Qty", PropertyOperator.大于, "null")).Message);
        // A name without a "Table." prefix is refused as an illegal property name.
        Assert.Contains("非法的属性名称", Assert.Throws<Exception>(() => Eval("Qty", PropertyOperator.等于, 1)).Message);
    }

    [Fact]
    public void XMLCondition_SelectsWithAndWithoutPrefix()
    {
        var document = new XmlDocument();
        // The root binds prefix p to urn:p, and the single child p:i carries ok='1'.
        document.LoadXml("<r xmlns:p='urn:p'><p:i ok='1'/></r>");
        var args = new ProcessflowEventArgs { DataItems = new DataItemCollection { ["Doc"] = document, ["Text"] = "<r><i/></r>" } };

        // Prefix lets the XPath use p:, so p:i[@ok='1'] finds the element while the ok='0' form
        // finds none.
        Assert.Equal(ConditionResult.Valid, new XMLCondition { Parameter = "Doc", Prefix = "p", XPath = "p:i[@ok='1']" }.Eval(args));
        Assert.Equal(ConditionResult.Invalid, new XMLCondition { Parameter = "Doc", Prefix = "p", XPath = "p:i[@ok='0']" }.Eval(args));
        // A string item is parsed as XML as well; /r/x matches nothing, so with NOT set the result
        // is Valid.
        Assert.Equal(ConditionResult.Valid, new XMLCondition { Parameter = "Text", XPath = "/r/i" }.Eval(args));
        Assert.Equal(ConditionResult.Valid, new XMLCondition { Parameter = "Text", XPath = "/r/x", NOT = true }.Eval(args));
    }

    [Fact]
    public async Task ChoiceCondition_HoldsOnlyAfterItsChoiceAndValidatesItsStep()
    {
        // Check branches to Pass and Fail through ChoiceTransitions; the checked condition is the
        // one on the Pass transition.
        var host = new Host();
        var check = new ProbeActivity { Name = "Check", Alias = "C" };
        var pass = new ChoiceTransition("Check", "Pass");
        var fail = new ChoiceTransition("Check", "Fail");
        var flow = host.Flow(check, new BusinessActivity { Name = "Pass", Alias = "P" }, new BusinessActivity { Name = "Fail", Alias = "F" }, pass, fail);
        var condition = (BusinessCondition)pass.Condition;

        // No choice has been made before the run, so the condition does not hold.
        Assert.Equal(ConditionResult.Invalid, condition.EvalResult());
        // The choice is set before running, so after the run only the Pass transition's condition
        // holds.
        check.Choice = "Pass";
        await flow.RunAsync("Check");
        Assert.Equal((ConditionResult.Valid, ConditionResult.Invalid), (condition.EvalResult(), ((BusinessCondition)fail.Condition).EvalResult()));
        condition.NOT = true;
        Assert.Equal(ConditionResult.Invalid, condition.EvalResult());

        // Validate reports a ChoiceCondition whose ActivityRowName names no step; the well-formed
        // ChoiceTransition adds no failure, so exactly one failure carries "Nope".
        var builder = Host.Builder(check, new Transition("Check", "Pass") { Condition = new ChoiceCondition { ActivityRowName = "Nope" } }, new ChoiceTransition("Check", "Pass"));
        Assert.Contains("Nope", Assert.Single(builder.Validate()).Error.Message);
    }

    [Fact]
    public void Conditions_ExpressionAndLabelFollowMasks()
    {
        var property = new PropertyCondition { Parameter = "Order", Property = "Qty", Operator = PropertyOperator.大于等于, Value = "5" };
        // With no Label set, the label is the generated expression: Parameter.Property, operator,
        // value.
        Assert.Equal("Order.Qty>=5", property.Label);
        property.NOT = true;
        // NOT wraps the expression as "!(...)".
        Assert.Equal("!(Order.Qty>=5)", property.Expression);
        // An explicit Label replaces the generated text.
        property.Label = "数量足够";
        Assert.Equal("数量足够", property.Label);
        // PropertyToCompare is written as the right side as given.
        Assert.Equal("Order.Qty<Limit.Max", new PropertyCondition { Parameter = "Order", Property = "Qty", Operator = PropertyOperator.小于, PropertyToCompare = "Limit.Max" }.Expression);
        // NoEqual renders as "<>".
        Assert.Equal("T.Qty<>3", new TableCondition { PropertyName = "T.Qty", Operator = PropertyOperator.NoEqual, Value = 3 }.Expression);
        // The XML label shows the parameter, the prefix and the quoted XPath, followed by
        // ".Result>0".
        Assert.Equal("Doc[p:\"p:i\"].Result>0", new XMLCondition { Parameter = "Doc", Prefix = "p", XPath = "p:i" }.Label);
        // A ChoiceTransition's condition is labelled step.Choice=target.
        Assert.Equal("Check.Choice=Pass", new ChoiceTransition("Check", "Pass").Condition.Label);
    }

    [Fact]
    public async Task BusinessActivity_SkipsProcessAsyncWhenDisabled()
    {
        // Off is disabled by its own property; Flagged by the data item
        // "<Name>_IsActivityDisabled" holding the text "True"; On has the same key set to false
        // and so runs.
        var off = new ProbeActivity { Name = "Off", Alias = "O", IsDisabled = true };
        var flagged = new ProbeActivity { Name = "Flagged", Alias = "F" };
        var on = new ProbeActivity { Name = "On", Alias = "N" };
        var flow = new Host().Flow(off, flagged, on, Host.Go("Off", "Flagged"), Host.Go("Flagged", "On"));
        flow.DataItems["Flagged_IsActivityDisabled"] = "True";
        flow.DataItems["On_IsActivityDisabled"] = false;

        await flow.RunAsync("Off");

        // Only On reached ProcessAsync.
        Assert.Equal((0, 0, 1), (off.Processed, flagged.Processed, on.Processed));
        // One initial item plus one per step, so disabled steps are still entered and recorded,
        // and only their processing is skipped.
        Assert.Equal(4, flow.Instance.FlowItems.Count);
    }

    [Fact]
    public async Task BusinessActivity_ThrowingProcessAsyncBecomesBusinessException()
    {
        var host = new Host();
        var flow = host.Flow(new ProbeActivity { Name = "Bad", Alias = "B", Throw = new InvalidOperationException("boom") });
        // ProcName keys the static FlowExceptions counter; removing the key first makes the count
        // 1 whatever ran earlier in the process.
        flow.Instance.ProcName = "抛错线";
        BusinessActivity.FlowExceptions.TryRemove("抛错线", out _);

        var error = await Assert.ThrowsAsync<BusinessException>(() => flow.RunAsync("Bad"));

        // The thrown error comes back as a BusinessException with Code "ProcessAsync" and the
        // inner message.
        Assert.Equal(("ProcessAsync", "boom"), (error.Code, error.Message));
        Assert.Equal(1, BusinessActivity.FlowExceptions["抛错线"]);
        // The original exception type and message are written to the log.
        Assert.True(host.Logs.Has("InvalidOperationException: boom"));
    }

    [Fact]
    public async Task BusinessActivity_RefusesEntryWhenCancelledOrDisabled()
    {
        // Four refusals: a cancelled token source in the data items (a zero delay cancels at
        // once), cancelling the instance's own source, or a Disabled or Finished tag.
        var refusals = new Action<BusinessProcessflow>[]
        {
            flow => flow.DataItems["CancellationTokenSource"] = new CancellationTokenSource(0),
            flow => flow.Instance.CancellationTokenSource.Cancel(),
            flow => flow.Instance.FlowTag = ProcessflowStatus.Disabled,
            flow => flow.Instance.FlowTag = ProcessflowStatus.Finished,
        };
        foreach (var refuse in refusals)
        {
            var step = new ProbeActivity { Name = "S", Alias = "S" };
            var flow = new Host().Flow(step);
            refuse(flow);

            // A refused entry returns an empty string, skips processing and adds no item beyond
            // the initial one.
            Assert.Equal("", await flow.RunAsync("S"));
            Assert.Equal(0, step.Processed);
            Assert.Single(flow.Instance.FlowItems);
        }
    }

    [Fact]
    public async Task BusinessProcessflow_WarnsOfNoHoldingTransitionBeforeItsLoggerWasRead()
    {
        var host = new Host();
        // The flow is assembled by hand: a Disabled instance whose task 1 is Finished, with the
        // service provider passed through the "IServiceProvider" item.
        var flow = new BusinessProcessflow(Host.Builder(new BusinessActivity { Name = "S", Alias = "S" }, new BusinessActivity { Name = "T", Alias = "T" }, Host.Go("S", "T")));
        var instance = new FlowInstance("1") { FlowTag = ProcessflowStatus.Disabled };
        instance.FlowItems.Add(new FlowItem { TaskID = 1, TaskStat = FlowItemStatus.Finished });
        flow.CurrentTaskId = 1;
        flow.DataItems["IServiceProvider"] = host.Services;
        flow.DataItems.FlowInstance = instance;

        Assert.Equal("", await flow.RunAsync("S"));
        // The run returns an empty string and the "no transition condition holds" warning still
        // reaches the log.
        Assert.True(host.Logs.Has("没有任何迁移条件成立"));
    }

    [Fact]
    public void BusinessActivity_ValidateRejectsStepWithoutNameOrAlias()
    {
        // The first step lacks an Alias, the second lacks a Name, and the third is complete.
        var builder = Host.Builder(new BusinessActivity { Name = "NoAlias" }, new BusinessActivity { Alias = "NoName" }, new BusinessActivity { Name = "Ok", Alias = "Ok" });

        var failures = builder.Validate();

        // One failure per incomplete step, so two.
        Assert.Equal(2, failures.Count);
        Assert.All(failures, f => Assert.Contains("没有设置Name或者Alias", f.Error.Message));
    }

    [Fact]
    public async Task BusinessActivity_StopwatchTypeDrivesInstanceStopwatch()
    {
        var types = new[] { StopwatchType.None, StopwatchType.Start, StopwatchType.Stop, StopwatchType.Restart, StopwatchType.Reset };
        var steps = types.Select(t => new BusinessActivity { Name = t.ToString(), Alias = t.ToString(), StopwatchType = t }).ToList();
        // Skip(1).Select pairs step i with step i+1, e.g. i = 0 links None to Start, chaining the
        // five steps in order.
        var flow = new Host().Flow(steps.Concat<object>(steps.Skip(1).Select((s, i) => Host.Go(steps[i].Name, s.Name))).ToArray());
        var states = new List<string>();
        // Maps the instance stopwatch to "none" when absent, "running", "zero" when stopped with
        // no ticks, or "stopped".
        string State() => flow.Instance.Stopwatch is not Stopwatch watch ? "none" : watch.IsRunning ? "running" : watch.ElapsedTicks == 0 ? "zero" : "stopped";
        // State is sampled on each entry, before the entered step's StopwatchType takes effect.
        flow.OnEnterAsync += (s, e) => { states.Add(State()); return Task.CompletedTask; };

        await flow.RunAsync("None");

        // Trace: entering None and Start sees none; Stop sees running (from Start); Restart sees
        // stopped; Reset sees running; after the run Reset has left it at zero.
        Assert.Equal(new[] { "none", "none", "running", "stopped", "running", "zero" }, states.Append(State()));
    }

    [Fact]
    public async Task BusinessActivity_TaskDelayWaitsBeforeProcessing()
    {
        // The step waits 100 ms before processing.
        var flow = new Host().Flow(new BusinessActivity { Name = "D", Alias = "D", TaskDelay = 100 });

        // FlowItems[1] is the step's own item (index 0 is the initial one), so its elapsed time
        // includes the wait.
        await flow.RunAsync("D");

        // 计时器与 DateTime.Now 的精度不同，留出几毫秒
        Assert.InRange(flow.Instance.FlowItems[1].ElapsedMilliseconds.Value, 90, 10_000);
    }

    /// <summary>
    /// A failing QueryEnter stops entry, leaving no item and an empty result; a failing QueryExit
    /// enters but keeps the step from exiting, so "Act" is returned; a failing Exit stops nothing.
    /// </summary>
    [Theory]
    [InlineData(ActivityAction.QueryEnter, false, "")]
    [InlineData(ActivityAction.QueryExit, true, "Act")]
    [InlineData(ActivityAction.Exit, true, "")]
    public async Task ActionActivity_FailingActionIsLoggedAndStopsOnlyItsQuery(ActivityAction action, bool entered, string rest)
    {
        var host = new Host();
        var flow = host.Flow(new RecordingAction { Name = "Act", Alias = "Act", Action = action, Moments = new List<string>(), Fail = true });

        Assert.Equal(rest, await flow.RunAsync("Act"));
        Assert.Equal(entered, flow.Instance.FlowItems.Any(i => i.TaskName == "Act"));
        Assert.True(host.Logs.Has("action failed"));
    }

    [Fact]
    public async Task EndActivity_NeedTagChangeFromPropertyAndOneResetForTwoEnds()
    {
        // NeedTagChange set on the end step reaches the reset callback as true.
        var flow = new Host().Flow(new EndActivity { Name = "End", Alias = "E", NeedTagChange = true });
        var resets = new List<bool>();
        flow.OnResetEventAsync += need => { resets.Add(need); return Task.FromResult(true); };
        await flow.RunAsync("End");
        Assert.Equal(new[] { true }, resets);

        // Three end steps follow Start; Quiet has AutoResetEvent off.
        var twoEnds = new Host().Flow(new BusinessActivity { Name = "Start", Alias = "S" }, new EndActivity { Name = "End1", Alias = "E1" },
            new EndActivity { Name = "End2", Alias = "E2" }, new EndActivity { Name = "Quiet", Alias = "Q", AutoResetEvent = false },
            Host.Go("Start", "End1"), Host.Go("Start", "End2"), Host.Go("Start", "Quiet"));
        resets.Clear();
        twoEnds.OnResetEventAsync += need => { resets.Add(need); return Task.FromResult(true); };
        await twoEnds.RunAsync("Start");
        // End1 and End2 together raise a single reset, with false, and Quiet raises none.
        Assert.Equal(new[] { false }, resets);
    }

    [Fact]
    public async Task ParallelEnd_FirstEntryEntersOnceAndEndsTheOtherBranch()
    {
        var host = new Host();
        // PS forks to the subflow Sub and to A; both join at PE in FirstEntry mode, which leads to
        // After.
        var flow = host.Flow(new ParallelStart { Name = "PS", Alias = "PS" }, new SubflowActivity { Name = "Sub", Alias = "Sub" },
            new BusinessActivity { Name = "A", Alias = "A" }, new ParallelEnd { Name = "PE", Alias = "PE", WaitMode = WaitMode.FirstEntry },
            new BusinessActivity { Name = "After", Alias = "After" },
            Host.Go("PS", "Sub"), Host.Go("PS", "A"), Host.Go("Sub", "PE"), Host.Go("A", "PE"), Host.Go("PE", "After"));

        await flow.RunAsync("PS");

        var items = flow.Instance.FlowItems;
        // Every Sub item is ended automatically (AutoFinish 1) because the other branch entered PE
        // first.
        Assert.All(items.Where(i => i.TaskName == "Sub"), i => Assert.Equal((FlowItemStatus.图元运行结束, (short)1), (i.TaskStat, i.AutoFinish)));
        // After is entered exactly once, at level "00".
        Assert.Single(items, i => i.TaskName == "After" && i.LevelCode == "00");
        // Running Sub again does not enter PE a second time.
        await flow.RunAsync("Sub");
        Assert.Single(items, i => i.TaskName == "PE");
    }

    [Fact]
    public void RecursivePropertyAccessor_WalksIndexesAndDictionariesAndReportsErrors()
    {
        // An array of one element and a dictionary whose only value is null.
        var source = new { items = new[] { new { n = 1 } }, map = new Dictionary<string, object> { ["k"] = null } };

        // "[n]" indexes into the array before the member is read.
        Assert.Equal(1, RecursivePropertyAccessor.GetPropertyValue(source, "items[0].n"));
        // A null dictionary value ends the walk with null even though a segment remains.
        Assert.Null(RecursivePropertyAccessor.GetPropertyValue(source, "map.k.deeper"));
        // A null path with an index reads position 2 of 10..14, which is 12.
        Assert.Equal(12, RecursivePropertyAccessor.GetPropertyValue(Enumerable.Range(10, 5), (string)null, 2));
        // An empty path returns the source itself.
        Assert.Same(source, RecursivePropertyAccessor.GetPropertyValue(source, ""));
        // Out-of-range indexes throw IndexOutOfRangeException, whether given in the path or as the
        // index argument.
        Assert.Throws<IndexOutOfRangeException>(() => RecursivePropertyAccessor.GetPropertyValue(source, "items[3].n"));
        Assert.Throws<IndexOutOfRangeException>(() => RecursivePropertyAccessor.GetPropertyValue(Enumerable.Range(0, 2), (string)null, 5));
        // An unknown member throws ArgumentException.
        Assert.Throws<ArgumentException>(() => RecursivePropertyAccessor.GetPropertyValue(source, "missing"));
    }

    [Fact]
    public void GetFlowItemValue_LogsAnUnreadablePathAndReadsNull()
    {
        var host = new Host();
        var probe = new ProbeActivity { Name = "P", Alias = "P" };
        var flow = host.Flow(probe);
        var list = new List<int> { 1 };
        // The list under "list_Value" holds one element, so index 4 is out of range.
        flow.DataItems["list_Value"] = list;

        // The unreadable path yields null and is logged as a flow-context error rather than
        // thrown.
        Assert.Null(probe.Read("list_Value[4]"));
        Assert.True(host.Logs.Has("获取流程上下文异常"));
        // A missing item and a blank path both read as null.
        Assert.Null(probe.Read("missing_Value.a"));
        Assert.Null(probe.Read(" "));
    }

    [Fact]
    public void FlowLogger_ExceptionDetailsCoverInnerAndAggregateExceptions()
    {
        var flow = new Host().Flow();
        var sink = new LogSink();
        var logger = new FlowLogger(sink, "Cat", flow);
        // The counter is shared across tests, so it is read first as a baseline.
        var counted = Host.Metrics.Get("Flow_Exception");
        // An aggregate holding an exception with a FriendlyException inner that carries details,
        // plus a timeout.
        var error = new AggregateException(new InvalidOperationException("outer", new FriendlyException("inner", "more details")), new TimeoutException("second"));

        logger.LogExceptionMessage(error, "Step", null);
        logger.LogExceptionMessage(new BusinessException("c", "business", "hidden details", logLevel: LogLevel.Information), null, null);

        var entries = sink.Entries.ToList();
        // The default level is Error, and a BusinessException's own logLevel is honoured.
        Assert.Equal((LogLevel.Error, LogLevel.Information), (entries[0].Level, entries[1].Level));
        // The error entry names each nested exception with its message, including the
        // FriendlyException's details.
        foreach (var line in new[] { "AggregateException", "InvalidOperationException: outer", "FriendlyException: inner", "more details", "TimeoutException: second" })
            Assert.Contains(line, entries[0].Message);
        // A BusinessException's details stay out of its entry.
        Assert.DoesNotContain("hidden details", entries[1].Message);
        // Each logged exception adds one to the counter.
        Assert.Equal(counted + 2, Host.Metrics.Get("Flow_Exception"));
    }

    [Fact]
    public async Task FlowVariableChannelListener_PlainLoggerLogsAThrowingHandler()
    {
        var sink = new LogSink();
        var cache = new VariableDataCache();
        var listener = new FlowVariableChannelListener(sink, cache);
        var ran = 0;
        // The first handler throws and the second counts calls, so a failing handler must not stop
        // the next.
        listener.TagChanged += (s, e) => throw new InvalidOperationException("plain failed");
        listener.TagChanged += (s, e) => ran++;
        var token = listener.CreateChannel("all", waitListener: true, timeout: TimeSpan.FromSeconds(5), variableFilter: null);

        // Creating a second channel returns the same token.
        Assert.Same(token, listener.CreateChannel("again", true, TimeSpan.FromSeconds(5), null));
        // The same value is written twice, but only one notification follows, so only the first
        // write raises TagChanged.
        await cache.SetValueAsync("Any", 1);
        await cache.SetValueAsync("Any", 1);

        Assert.Equal(1, ran);
        // The throwing handler produces exactly one Error entry.
        var entry = Assert.Single(sink.Entries);
        Assert.Equal(LogLevel.Error, entry.Level);
    }

    /// <summary>
    /// Each row gives the value, the expected DiscKey and the stored value: integers use key 1,
    /// floating values key 2 as decimals, dates 3, GUIDs 4, and text key 0. NaN and long are stored
    /// as text, text over 4000 characters is cut to 4000, and null uses key -1.
    /// </summary>
    public static TheoryData<object, int, object> ValueKinds => new()
    {
        { 7, 1, 7 },
        { 2.5d, 2, 2.5m },
        { 1.25f, 2, 1.25m },
        { 1e-7d, 2, 0.0000001m },
        { double.NaN, 0, "NaN" },
        { new DateTime(2026, 1, 2), 3, new DateTime(2026, 1, 2) },
        { Guid.Empty, 4, Guid.Empty },
        { "s", 0, "s" },
        { 5L, 0, "5" },
        { new string('x', 4001), 0, new string('x', 4000) },
        { null, -1, null },
    };

    [Theory]
    [MemberData(nameof(ValueKinds))]
    public void ExtAttributes_StoreEachValueKind(object value, int discKey, object stored)
    {
        var attribute = ExtAttribute.CreateExtAttribute("p", 1, "k", value);
        var itemAttribute = FlowItemExtAttribute.CreateExtAttribute("p", 1, "k", value);

        // Both attribute types must store every kind alike.
        Assert.Equal((discKey, stored), (attribute.DiscKey, attribute.GetValue()));
        Assert.Equal((discKey, stored), (itemAttribute.DiscKey, itemAttribute.GetValue()));
    }

    [Fact]
    public void FlowInstance_TraceIdFallsBackForProcIdThatIsNotHex()
    {
        // A ProcId that is not hex still yields a non-empty trace id.
        Assert.NotEqual(Guid.Empty, new FlowInstance("产线-01").GetTraceId());
        // Without a start time, the elapsed time is null.
        Assert.Null(new FlowItem { FinishTime = DateTime.Now }.ElapsedMilliseconds);
    }

    [Theory]
    [InlineData("'q'", FlowParameterDataType.String, "q")]
    [InlineData("Lookup", FlowParameterDataType.String, "looked")]
    [InlineData("2.5", FlowParameterDataType.Float, 2.5f)]
    [InlineData("False", FlowParameterDataType.Boolean, false)]
    [InlineData("Lookup", FlowParameterDataType.Int, null)]
    [InlineData("Lookup", FlowParameterDataType.Object, "\"looked\"")]
    [InlineData("", FlowParameterDataType.Int, "")]
    public void HttpParameterModel_ConvertsToItsDataType(string read, FlowParameterDataType type, object expected)
    {
        var model = new HttpBodyParameterModel { ParameterName = "p", ReadParameterName = read, DataType = type };

        Assert.Equal(expected, model.GetRealValue(name => "\"looked\""));
    }

    [Fact]
    public void HttpParameterModel_HeaderIsTextAndResponseTypeFollowsDataType()
    {
        // A header keeps numeric text as a string, and a name the lookup cannot resolve gives
        // null.
        Assert.Equal("7", new HttpHeaderParameterModel { ReadParameterName = "7" }.GetRealValue(_ => null));
        Assert.Null(new HttpHeaderParameterModel { ReadParameterName = "Missing" }.GetRealValue(_ => null));
        var response = new HttpResponseParameterModel { ParameterName = "data.a" };
        // The path data.a cannot be read from the value 1, so the result is null.
        Assert.Null(response.GetRealValue(_ => 1));
        // Type follows DataType in the order string, int, float, bool, object.
        Assert.Equal(new[] { typeof(string), typeof(int), typeof(float), typeof(bool), typeof(object) },
            Enum.GetValues<FlowParameterDataType>().Select(t => { response.DataType = t; return response.Type; }));
        // The collection indexes its members by ParameterName.
        Assert.Same(response, new HttpParameterModels<HttpResponseParameterModel> { response }["data.a"]);
    }

    [Fact]
    public void FlowFieldModel_UnknownDisplayTypeAndNoTypeHaveNoNames()
    {
        // DisplayType 9 has no name and no type is set, so both names are null; IsRequired exports
        // as "是".
        var data = new FlowFieldModel { DisplayType = 9, IsRequired = true }.GetExportData("f");

        Assert.Equal(new object[] { null, null, "是" }, new[] { "DisplayTypeName", "TypeName", "IsRequiredName" }.Select(k => data[k]));
    }
}
