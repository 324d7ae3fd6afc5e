// 替身（stand-in）：工作流内核 SYC.Flow.Kernel 的枚举，按本项目的调用方编写；包源不提供真实内核。
namespace SYC.Flow.Kernel.Enums
{
    public enum ConditionResult { Valid, Invalid }

    public enum PropertyOperator { 等于, 不等于, 大于, 大于等于, 小于, 小于等于, 包含, Equal = 等于, NoEqual = 不等于 }

    /// <summary>步骤状态：小于 Completed 的为未完成的步骤</summary>
    public enum FlowItemStatus { Running = 0, Completed = 3, Finished, ForceFinish, HistoryData, 图元运行结束, 节点终止 }

    public enum ProcessflowStatus { Running, Disabled, Finished }

    public enum TransitionJoinType { None, Or }

    /// <summary>Multiple：沿所有成立的迁移；Single：只沿第一条成立的迁移</summary>
    public enum TransitionSplitType { Multiple, Single }

    /// <summary>Async：进入后停下，等宿主再次运行该步骤</summary>
    public enum ActivityRunMode { Immediately, Async }

    public enum AdjacentDirector { Foward, Back }

    public enum WaitMode { FirstEntry, AllArrive }
}
