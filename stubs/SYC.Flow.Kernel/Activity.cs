// 替身（stand-in）：工作流内核 SYC.Flow.Kernel 的步骤、迁移与条件基类，按本项目的调用方编写；包源不提供真实内核。
using System.Collections;
using SYC.Flow.Kernel.Enums;
using SYC.Flow.Kernel.Interface;

namespace SYC.Flow.Kernel
{
    public class Activity : IActivityRow
    {
        public Processflow Owner { get; internal set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public TransitionJoinType JoinType { get; set; }
        public virtual TransitionSplitType SplitType { get; set; }
        public virtual ActivityRunMode EnterMode { get; set; }
        public virtual ActivityRunMode ExitMode { get; set; }

        public event FlowEventHandler OnEnterAsync;
        public event FlowEventHandler OnExecuteAsync;
        public event FlowEventHandler OnExitAsync;

        public virtual Task<bool> CanEnterAsync(ProcessflowEventArgs args) => Task.FromResult(true);
        public virtual Task<bool> CanExitAsync(ProcessflowEventArgs args) => Task.FromResult(true);
        public virtual Task EnterAsync(ProcessflowEventArgs args) => RaiseAsync(OnEnterAsync, args);
        public virtual Task ExecuteAsync(ProcessflowEventArgs args) => RaiseAsync(OnExecuteAsync, args);
        public virtual Task ExitAsync(ProcessflowEventArgs args) => RaiseAsync(OnExitAsync, args);
        public virtual ValidateObject Validate(ProcessflowBuilder builder) => new ValidateObject(this);

        private Task RaiseAsync(FlowEventHandler handler, ProcessflowEventArgs args)
        {
            if (handler == null)
            {
                return Task.CompletedTask;
            }
            return Task.WhenAll(handler.GetInvocationList().Cast<FlowEventHandler>().Select(h => h(this, args)));
        }
    }

    /// <summary>并行开始：每条成立的迁移按 ParalleInfo 的每一项开出一个分支</summary>
    public class ParallelStartActivity : Activity
    {
        public virtual IDictionary ParalleInfo { get; set; } = new SortedList();
        public virtual string LevelCode { get; set; }
        public virtual int CurrentLevelMax { get; protected set; }

        /// <summary>分支级号 "LevelCode-键:序号"，序号接着 CurrentLevelMax 往下数，同一次分叉的级号等长</summary>
        internal List<(string Sink, ProcessflowEventArgs Args)> OpenBranches(ProcessflowEventArgs args, IList<string> sinks)
        {
            var infos = ParalleInfo.Cast<DictionaryEntry>().ToList();
            var level = LevelCode;
            var number = CurrentLevelMax;
            var width = (number + sinks.Count * infos.Count).ToString().Length;
            var branches = new List<(string, ProcessflowEventArgs)>();
            foreach (var sink in sinks)
            {
                foreach (var info in infos)
                {
                    number++;
                    branches.Add((sink, new ProcessflowEventArgs
                    {
                        DataItems = args.DataItems,
                        LevelCode = $"{level}-{info.Key}:{number.ToString().PadLeft(width, '0')}",
                        LevelKey = info.Key?.ToString(),
                        LevelLabel = info.Value?.ToString(),
                    }));
                }
            }
            CurrentLevelMax = number;
            return branches;
        }
    }

    /// <summary>并行结束：进入时结束其他分支，并回到父级号</summary>
    public class ParallelEndActivity : Activity
    {
        public WaitMode WaitMode { get; set; } = WaitMode.AllArrive;

        public virtual void EndingParallelProcess(string fartherLevel) { }

        public virtual string[] AllSubflowCode(string currentLevel) => new string[0];

        public virtual DictionaryEntry GetParentInfo(string currentLevel) => default;

        public override Task EnterAsync(ProcessflowEventArgs args)
        {
            var current = args.LevelCode;
            foreach (var code in AllSubflowCode(current).Where(c => c != current))
            {
                EndingParallelProcess(code);
            }
            var parent = GetParentInfo(current);
            args.LevelCode = ParallelHelper.GetParentLevel(current);
            args.LevelKey = parent.Key?.ToString();
            args.LevelLabel = parent.Value?.ToString();
            return base.EnterAsync(args);
        }
    }

    public class Transition
    {
        private Condition _condition;

        public Transition() { }

        public Transition(string source, string sink)
        {
            Source = source;
            Sink = sink;
        }

        public string Source { get; set; }
        public string Sink { get; set; }
        public virtual string Label { get; set; }

        public Condition Condition
        {
            get => _condition;
            set
            {
                _condition = value;
                if (value != null)
                {
                    value.Transition = this;
                }
            }
        }
    }

    /// <summary>迁移条件：未重写 Eval 的条件总是成立，NOT 取反</summary>
    public class Condition
    {
        protected string label;

        public Processflow Owner { get; internal set; }
        public virtual Transition Transition { get; set; }
        public bool NOT { get; set; }
        public virtual string Label { get => label; set => label = value; }

        public virtual ConditionResult Eval(ProcessflowEventArgs args) => NOTOperator(ConditionResult.Valid);

        public ConditionResult Eval() => Eval(Owner.CreateArgs());

        protected ConditionResult NOTOperator(ConditionResult result)
        {
            if (!NOT)
            {
                return result;
            }
            return result == ConditionResult.Valid ? ConditionResult.Invalid : ConditionResult.Valid;
        }

        public virtual ValidateObject Validate(ProcessflowBuilder builder) => new ValidateObject(this);
    }
}
