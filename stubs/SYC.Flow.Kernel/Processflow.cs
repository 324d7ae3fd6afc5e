// 替身（stand-in）：工作流内核 SYC.Flow.Kernel 的流程构建器与流程运行，按本项目的调用方编写；包源不提供真实内核。
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel.Enums;
using SYC.Flow.Kernel.Interface;

namespace SYC.Flow.Kernel.Interface
{
    public interface IActivityRow
    {
        string Name { get; }
    }

    public interface IProcessflowBuilder
    {
        Activity Root { get; }
        ActivityCollection Activities { get; }
        List<Transition> Transitions { get; }
    }
}

namespace SYC.Flow.Kernel
{
    /// <summary>步骤集合，按名称查找，未知名称得到 null</summary>
    public class ActivityCollection : Collection<Activity>
    {
        public Activity this[string name] => Items.FirstOrDefault(a => a.Name == name);
    }

    /// <summary>宿主用来组装流程定义：添加步骤与迁移，并在使用前校验</summary>
    public class ProcessflowBuilder : IProcessflowBuilder
    {
        public ActivityCollection Activities { get; } = new ActivityCollection();
        public List<Transition> Transitions { get; } = new List<Transition>();
        public Activity Root => Activities.FirstOrDefault();

        public ProcessflowBuilder AddActivity(Activity activity)
        {
            Activities.Add(activity);
            return this;
        }

        public ProcessflowBuilder AddTransition(Transition transition)
        {
            Transitions.Add(transition);
            return this;
        }

        /// <summary>校验每个步骤与每个迁移条件，返回失败项</summary>
        public List<ValidateObject> Validate()
        {
            return Activities.Select(a => a.Validate(this))
                .Concat(Transitions.Where(t => t.Condition != null).Select(t => t.Condition.Validate(this)))
                .Where(v => v?.Error != null)
                .ToList();
        }
    }

    public class Processflow
    {
        public const string RootLevel = "00";

        protected Dictionary<string, Activity> activities = new Dictionary<string, Activity>();
        protected List<Transition> transitions;
        private readonly ConcurrentDictionary<string, ProcessflowEventArgs> _waiting = new ConcurrentDictionary<string, ProcessflowEventArgs>();

        public Processflow(IProcessflowBuilder builder)
        {
            foreach (var activity in builder.Activities)
            {
                activity.Owner = this;
                activities[activity.Name] = activity;
            }
            transitions = new List<Transition>(builder.Transitions);
            foreach (var transition in transitions.Where(t => t.Condition != null))
            {
                transition.Condition.Owner = this;
            }
        }

        public string Name { get; set; }
        public DataItemCollection DataItems { get; set; } = new DataItemCollection();
        public ILogger Logger { get; set; }

        public Activity this[string name] => name != null && activities.TryGetValue(name, out var activity) ? activity : null;

        internal ProcessflowEventArgs CreateArgs() => new ProcessflowEventArgs { DataItems = DataItems, LevelCode = RootLevel };

        /// <summary>
        /// 从指定步骤运行，返回运行停下的步骤名；第一个步骤没有成立的迁移时返回空串
        /// </summary>
        public Task<string> Run(string activityName, ProcessflowEventArgs args)
        {
            return RunActivityAsync(this[activityName], args ?? CreateArgs());
        }

        /// <summary>相邻步骤：键为相邻步骤，值为迁移</summary>
        public Hashtable GetAdjacentActivities(IActivityRow row, AdjacentDirector dir)
        {
            var result = new Hashtable();
            foreach (var transition in transitions)
            {
                var (from, to) = dir == AdjacentDirector.Foward ? (transition.Source, transition.Sink) : (transition.Sink, transition.Source);
                if (from == row.Name && this[to] is Activity activity)
                {
                    result[activity] = transition;
                }
            }
            return result;
        }

        private async Task<string> RunActivityAsync(Activity activity, ProcessflowEventArgs args)
        {
            if (_waiting.TryRemove(activity.Name, out var waitingArgs))
            {
                args = waitingArgs;
            }
            else
            {
                if (!await activity.CanEnterAsync(args).ConfigureAwait(false))
                {
                    return "";
                }
                await activity.EnterAsync(args).ConfigureAwait(false);
                if (activity.EnterMode == ActivityRunMode.Async)
                {
                    _waiting[activity.Name] = args;
                    return activity.Name;
                }
            }
            await activity.ExecuteAsync(args).ConfigureAwait(false);
            if (!await activity.CanExitAsync(args).ConfigureAwait(false))
            {
                return activity.Name;
            }
            await activity.ExitAsync(args).ConfigureAwait(false);

            var sinks = new List<string>();
            foreach (var transition in transitions.Where(t => t.Source == activity.Name).ToList())
            {
                if (transition.Condition == null || transition.Condition.Eval(args) == ConditionResult.Valid)
                {
                    sinks.Add(transition.Sink);
                    if (activity.SplitType == TransitionSplitType.Single)
                    {
                        break;
                    }
                }
            }
            var paths = activity is ParallelStartActivity parallelStart
                ? parallelStart.OpenBranches(args, sinks)
                : sinks.Select(sink => (sink, args)).ToList();
            var rest = "";
            foreach (var (sink, pathArgs) in paths)
            {
                var result = await RunActivityAsync(this[sink], pathArgs).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(result))
                {
                    rest = result;
                }
            }
            return rest;
        }
    }
}
