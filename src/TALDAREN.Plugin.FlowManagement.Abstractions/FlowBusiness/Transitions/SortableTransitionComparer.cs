/*
 * Orders dictionary entries by their values, so that SortableTransition values sort by SortIndex
 * and all other values come first.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Transitions;

/// <summary>
/// 可排序过渡对象比较器
/// </summary>
public class SortableTransitionComparer : IComparer<System.Collections.DictionaryEntry>
{
    #region IComparer 成员
    /// <summary>
    /// 比较
    /// </summary>
    /// <param name="x">DictionaryEntry键值对</param>
    /// <param name="y">DictionaryEntry键值对</param>
    /// <returns></returns>
    public int Compare(System.Collections.DictionaryEntry x, System.Collections.DictionaryEntry y)
    {
        bool bIsXSortable = false;
        bool bIsYSortable = false;
        if (x.Value is SortableTransition)
        {
            bIsXSortable = true;
        }
        if (y.Value is SortableTransition)
        {
            bIsYSortable = true;
        }
        // Values that are not sortable compare equal to each other and less than any sortable
        // value, so an ascending sort puts them first.
        if (!bIsXSortable && !bIsYSortable)
        {
            //都不是可排序对象
            return 0;
        }
        if (bIsXSortable && !bIsYSortable)
        {
            return 1;
        }
        if (!bIsXSortable && bIsYSortable)
        {
            return -1;
        }

        SortableTransition st = x.Value as SortableTransition;
        SortableTransition st2 = y.Value as SortableTransition;
        // When both values are sortable, the order is ascending by SortIndex, e.g. 1 before 4.
        return st.CompareTo(st2);
    }

    #endregion
}
