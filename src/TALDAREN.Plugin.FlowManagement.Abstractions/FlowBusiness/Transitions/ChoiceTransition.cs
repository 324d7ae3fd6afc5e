/*
 * Business transition whose two-argument constructor attaches a new ChoiceCondition; the
 * parameterless constructor does not touch Condition.
 */
using System;
using SYC.Flow.Kernel;

using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;

/// <summary>
/// 带选择信息的迁移信息，用于数据指派过程中对于部分业务的处理
/// </summary>
[Design("选择迁移", "通过判断当前的选择信息判断条件结果", Visible = false, Sort = 2)]
[Serializable]
public class ChoiceTransition : BusinessTransition
{
    public ChoiceTransition()
    {

    }

    public ChoiceTransition(string source, string sink)
        : base(source, sink)
    {
        Condition = new ChoiceCondition();
    }
}
