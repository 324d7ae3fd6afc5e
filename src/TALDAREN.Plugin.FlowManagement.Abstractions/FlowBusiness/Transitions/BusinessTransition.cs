/*
 * Transition variants for the flow designer. BusinessTransition adds a Label shown in the designer
 * and keeps that value in its own auto-property. SortableTransition orders transitions by an
 * unsigned SortIndex through IComparable. FiltrableTransition adds a code and extended properties
 * that can be used to pick transitions.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SYC.Flow.Kernel; 

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;


/// <summary>
/// 在基本迁移Transition的基础上支持扩展属性
/// </summary>
[Design("业务迁移", "在基本迁移的基础上支持扩展属性", Sort = 1)] 
[Serializable]
public class BusinessTransition : Transition
{ 
    public BusinessTransition(string source, string sink)
        : base(source, sink)
    { }

    public BusinessTransition()
    { }


    /// <summary>
    /// 标签，在转移条件变化的情况下，提供一个可以Acceptor可以动态获取的字符串。
    /// </summary>
    [Design("@str_T_P_Label", "@str_T_PDesc_Label")]
    [Category("基本信息")]
    [DataMember]
    public override string Label { get; set; }
}

/// <summary>
/// 可排序Transition
/// </summary>
[Design("可排序迁移", "迁移可排序", Visible = false, Sort = 3)]
[Serializable]
public class SortableTransition : Transition, IComparable
{
    public SortableTransition()
    {

    }

    public SortableTransition(string source, string sink)
        : base(source, sink)
    {

    }

    /// <summary>
    /// Backing field for SortIndex; it starts at 0, so new transitions sort first among sortable
    /// ones.
    /// </summary>
    protected uint m_nSortIndex = 0;

    public uint SortIndex
    {
        get { return m_nSortIndex; }
        set
        {
            if (m_nSortIndex != value)
            {
                m_nSortIndex = value;
            }

        }
    }

    #region IComparable 成员

    /// <summary>
    /// Sorts ascending by SortIndex: 2 against 5 gives -1, and equal indexes give 0. A null
    /// argument, or one that is not a SortableTransition, gives 1 and places this transition after
    /// it.
    /// </summary>
    public int CompareTo(object obj)
    {
        // 0 相同
        // 1 大于
        // -1 小于
        SortableTransition tmp = obj as SortableTransition;
        if (null == tmp)
        {
            // 放在集合最下
            return 1;
        }

        if (this.SortIndex > tmp.SortIndex)
        {
            return 1;
        }
        else if (this.SortIndex == tmp.SortIndex)
        {
            return 0;
        }
        else
        {
            // 小于
            return -1;
        }
    }

    #endregion
}

/// <summary>
/// 可以筛选的Transition
/// </summary>
[Design("筛选迁移", "迁移可以筛选", Visible = false, Sort = 4)]
[Serializable]
public class FiltrableTransition : SortableTransition
{
    /// <summary>
    /// 流程编号
    /// </summary>
    [Design("迁移标识", "该迁移的标识，可用于筛选")]
    [Category("业务信息")]
    [DataMember]
    public string TransitionCode { get; set; } = "0";

    /// <summary>
    /// 默认连接
    /// </summary>
    [Design("扩展属性", "步骤扩展属性")]
    [Category("业务信息")]
    [DataMember]
    public BusinessPropertyCollection ExtendedProperty { get; set; } = new BusinessPropertyCollection();

    /// <summary>
    /// With either constructor, TransitionCode starts as "0" and ExtendedProperty as an empty
    /// collection.
    /// </summary>
    public FiltrableTransition()
    {
    }

    public FiltrableTransition(string source, string sink)
        : base(source, sink)
    {
    }
}
