/*
 * Reads a value from an object graph by a dotted path such as "Order.Lines[2].Name". The string
 * overload splits the path on dots and hands the segments to the array overload. That overload
 * walks the segments in turn, using lookups in string-keyed dictionaries or reflection on
 * properties, and applies any bracketed index after each read through GetNthElement. An optional
 * dataIndex selects an element of the source before the walk starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;

/// <summary>
/// 反射读取嵌套属性值
/// </summary>
public class RecursivePropertyAccessor
{
    /// <summary>
    /// 通过反射获取属性值
    /// </summary>
    /// <param name="source">对象</param>
    /// <param name="propertyPath">属性路径</param>
    /// <param name="dataIndex">数据下标</param>
    /// <returns></returns>
    public static object GetPropertyValue(object source, string propertyPath, int? dataIndex = null)
    {
        if (source == null)
            return source;

        // A null source, or a call with neither a path nor an index, returns the source unchanged.
        if (string.IsNullOrEmpty(propertyPath) && dataIndex == null)
            return source;

        string[] properties = propertyPath?.Split('.');
        return GetPropertyValue(source, properties, dataIndex);
    }

    /// <summary>
    /// 通过反射获取属性值
    /// </summary>
    /// <param name="source">对象</param>
    /// <param name="properties">属性路径组</param>
    /// <param name="dataIndex">数据下标</param>
    /// <returns></returns>
    public static object GetPropertyValue(object source, string[] properties, int? dataIndex = null)
    {
        if (source == null)
            return source;

        if ((properties == null || !properties.Any()) && dataIndex == null)
            return source;

        object propertyValue = source;
        if (dataIndex != null)
            propertyValue = GetNthElement(source, dataIndex ?? 0); // 从IList或IEnumerable中获取第n个元素

        if (properties == null || !properties.Any())
            return propertyValue;

        int length = properties.Length;
        foreach (var i in Enumerable.Range(0, length))
        {
            string propertyName = properties[i];
            int? nestedDataIndex = null; // 嵌套集合下标
            if (propertyName.Contains('['))
            {
                int indexStart = propertyName.IndexOf('[');
                int indexEnd = propertyName.IndexOf(']');

                // Example: in "Lines[2]", indexStart is 5 and indexEnd is 7, so "2" parses to
                // index 2 and the name becomes "Lines". An empty or non-numeric bracket leaves the
                // segment whole, and it is then looked up exactly as written.
                if (indexEnd > indexStart + 1 && int.TryParse(propertyName.Substring(indexStart + 1, indexEnd - indexStart - 1), out int value))
                {
                    nestedDataIndex = value;
                    propertyName = propertyName.Substring(0, indexStart);
                }
            }

            if (propertyValue is IDictionary<string, object> dict)
            {
                // A missing key yields null, which ends the walk and makes the method return null.
                dict.TryGetValue(propertyName, out propertyValue);
            }
            else
            {
                PropertyInfo propertyInfo = propertyValue.GetType().GetProperty(propertyName);

                // An unknown property on an object that is not a dictionary throws instead of
                // returning null.
                if (propertyInfo == null)
                    throw new ArgumentException($"Property '{propertyName}' not found on type '{propertyValue.GetType().Name}'");

                propertyValue = propertyInfo.GetValue(propertyValue);
            }

            // A null value ends the walk early: later segments are not evaluated and null is
            // returned.
            if (propertyValue == null)
                break;

            if (nestedDataIndex != null)
                propertyValue = GetNthElement(propertyValue, nestedDataIndex ?? 0); // 从IList或IEnumerable中获取第n个元素
        }

        return propertyValue;
    }

    /// <summary>
    /// 从IList或IEnumerable中获取第n个元素
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="n"></param>
    /// <returns></returns>
    public static object GetNthElement(object obj, int n)
    {
        // Lists are bounds-checked by index; other enumerables are walked from the start, and a
        // negative or too large n throws IndexOutOfRangeException. A string counts as enumerable
        // and yields its nth character, and any value that is not enumerable gives null.
        if (obj is IList list)
        {
            if (n >= 0 && n < list.Count)
                return list[n];
            else
                throw new IndexOutOfRangeException("Index is out of range.");
        }
        else if (obj is IEnumerable enumerable)
        {
            int count = 0;
            foreach (var element in enumerable)
            {
                if (count == n)
                    return element;
                count++;
            }

            throw new IndexOutOfRangeException("Index is out of range.");
        }

        return null;
    }

}
