/*
 * Base class for flow transition conditions that carries a format mask and an expression string
 * for the designer. getExpression turns the mask into the concrete expression, wrapping it in a
 * negation when NOT is set. EvalResult exposes the result of the inherited Eval publicly.
 */
using System;
using System.ComponentModel;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.Runtime.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions;

/// <summary>
/// 业务转移条件基类
/// </summary>  
[Design("业务条件", "业务条件的基类", Visible = false)]
[Serializable]
public class BusinessCondition : Condition
{

    /// <summary>
    /// 条件表达式掩码
    /// </summary>
    [Design("表达式掩码", "表达式掩码")]
    [Category("业务信息")]
    [ReadOnly(true)]
    [DataMember]
    protected virtual string ExpressionMask { get; set; }

    /// <summary>
    /// 条件表达式
    /// </summary>
    [Design("条件表达式", "条件表达式")]
    [Category("业务信息")]
    [DataMember]
    public virtual string Expression { get; set; }

    /// <summary>
    /// 标签，在转移条件变化的情况下，提供一个可以Acceptor可以动态获取的字符串。
    /// </summary>
    [Design("@str_C_P_Label", "@str_C_PDesc_Label")]
    [Category("业务信息")]
    [DataMember]
    public override string Label
    {
        // Falls back to Expression when the inherited label field is null or empty, so a condition
        // without a label still shows its expression text.
        get
        {
            if (string.IsNullOrEmpty(label))
                return Expression;
            return label;
        }
        set { base.Label = value; }

    }

    /// <summary>
    /// 获取真实的条件表达式
    /// </summary>
    protected string getExpression(params object[] args)
    {
        string mask = this.ExpressionMask;
        // Example: the mask "{0} > {1}" with NOT set becomes "!({0} > {1})", and the args ("a", 5)
        // then yield "!(a > 5)".
        if (this.NOT)
        {
            mask = string.Format("!({0})", this.ExpressionMask);
        }
        return string.Format(mask, args);
    }

    /// <summary>
    /// 评估条件当前的结果
    /// </summary>
    /// <returns></returns>
    public ConditionResult EvalResult()
    {
        return Eval();
    }
}
