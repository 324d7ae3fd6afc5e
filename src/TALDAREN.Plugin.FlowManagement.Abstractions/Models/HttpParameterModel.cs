/*
 * Models the parameters of an HTTP call made from a flow and resolves their values. A collection
 * looks up parameters by name and turns them into a name-to-value dictionary by asking each for
 * its real value. Header, query and body parameters share one path: the source text is either a
 * literal constant, converted as written, or a key handed to a caller-supplied lookup whose result
 * is then converted. Header and query values resolve as strings, body values by their DataType.
 * Response parameters describe where a result is read and written, and resolve to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
    /// <summary>
    /// HTTP方法参数集合模型
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class HttpParameterModels<T> : Collection<T>
        where T : HttpParameterModel
    {
        /// <summary>
        /// Returns the first parameter with that exact, case-sensitive name, or null. With
        /// duplicate names only the first is reachable.
        /// </summary>
        public virtual HttpParameterModel? this[string? parameterName] => this.FirstOrDefault(e => e.ParameterName == parameterName);


        /// <summary>
        ///  先构建参数字典，给获取参数值的函数调用，获取参数值，即把参数名称替换成相应参数值构建一个【参数名:参数值数据】Dictionary
        /// , 再转换成【参数值:参数值数据】Dictionary，用于字符串支持大括号替换内容，每一个内容替换对应值
        /// </summary>
        /// <param name="getValue"></param>
        /// <returns></returns>
        public virtual Dictionary<string, object?> ToDictionary(Func<string, object?> getValue)
        {
            // Parameters with a null, empty or whitespace name are skipped. Two parameters sharing
            // a name make ToDictionary throw an ArgumentException.
            return this.Where(e => !e.ParameterName.IsNullOrWhiteSpace()).ToDictionary(k => k.ParameterName, v => v.GetRealValue(getValue));
        }
    }


    /// <summary>
    /// HTTP方法参数设计模型
    /// </summary>
    [Serializable]
    public abstract class HttpParameterModel
    {
        /// <summary>
        /// 获取真正参数值，具体类重写规则
        /// </summary>
        /// <param name="getValue">传入获取值的函数，按参数名获取对应值，已经过转换成固定类型，可能为null</param>
        /// <returns></returns>
        public abstract object? GetRealValue(Func<string, object?> getValue);


        /// <summary>
        /// 参数名
        /// </summary>
        [Design("参数名", "参数名", Sort = 1)]
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public virtual string ParameterName { get; set; }


        /// <summary>
        /// 说明
        /// </summary>
        [Design("说明", "说明", Sort = 100)]
        [DataMember]
        public virtual string Description { get; set; }


        /// <summary>
        /// 按数据类型获取真正参数值
        /// </summary>
        /// <param name="getValue">传入获取值的函数，性能提高确保只计算一次参数值的算法，而不是相同参数名多此计算问题</param>
        /// <param name="originalValue"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        protected virtual object? GetRealValue(Func<string, object?> getValue, string? originalValue, FlowParameterDataType? dataType)
        {
            // Example: source 42 with type Int is a constant and becomes the integer 42. Source
            // orderNo is not a constant, so getValue("orderNo") is called and its result is
            // converted.
            if (!originalValue.IsNullOrWhiteSpace())
            {
                //当参数名.ToString是以 串 ”或12数字{}' 定义的包含为常量，否则查找对应关联
                if (!IsConstants(originalValue))
                    return GetValue(getValue(originalValue), dataType);
                else
                    return GetValue(originalValue, dataType);
            }
            // Reached only for null, empty or whitespace text. That text is returned as is, so
            // whitespace stays whitespace rather than becoming null.
            return originalValue;
        }

        /// <summary>
        /// 得到符合类型的转换值
        /// </summary>
        /// <param name="originalValue">原始值</param>
        /// <param name="dataType">当前值数据类型</param>
        /// <returns></returns>
        public object? GetValue(object? originalValue, FlowParameterDataType? dataType)
        {
            // A null value or a null data type yields null. So does any data type outside the five
            // handled cases, which falls out of the switch.
            if (originalValue is not null && dataType.HasValue)
            {
                switch (dataType)
                {
                    case FlowParameterDataType.String:
                        {
                            // One pair of matching outer double or single quotes is stripped, so
                            // "abc" becomes abc. The length check keeps a lone quote character
                            // from counting as both ends. Unquoted input is returned as the
                            // original object, not its string form.
                            var strValue = originalValue.ToString()!;
                            if (strValue.Length > 1 && strValue.StartsWith("\"") && strValue.EndsWith("\""))
                                return strValue.Substring(1, strValue.Length - 2);
                            if (strValue.Length > 1 && strValue.StartsWith("'") && strValue.EndsWith("'"))
                                return strValue.Substring(1, strValue.Length - 2);
                            return originalValue;
                        }
                    case FlowParameterDataType.Int:
                        {
                            // Int, Float and Boolean parse the value's string form. A failed parse
                            // returns default, which is null here because the method returns
                            // object?, not 0 or false. Example: 1.5 under Int gives null.
                            if (int.TryParse(originalValue.ToString(), out var intValue))
                                return intValue;
                            return default;
                        }
                    case FlowParameterDataType.Float:
                        {
                            // Without a format provider, float.TryParse follows the current
                            // culture, so the accepted decimal separator depends on the thread
                            // culture.
                            if (float.TryParse(originalValue.ToString(), out var floatValue))
                                return floatValue;
                            return default;
                        }
                    case FlowParameterDataType.Boolean:
                        {
                            // Only true or false, in any letter case, parse; 1 or yes gives null.
                            if (bool.TryParse(originalValue.ToString(), out var boolValue))
                                return boolValue;
                            return default;
                        }
                    case FlowParameterDataType.Object:
                        {
                            return originalValue;
                        }
                }
            }

            return null;
        }


        /// <summary>
        /// 检查是否为常量，如""字符什，整型，浮点型，bool类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool IsConstants(string value)
        {
            // A value is constant when it is wrapped in double or single quotes, or when it reads
            // as a boolean, an int or a float. A single quote character alone passes this test,
            // and GetValue then leaves it unstripped.
            if (value.StartsWith("\"") && value.EndsWith("\""))
                return true;
            if (value.StartsWith("'") && value.EndsWith("'"))
                return true;
            // The comparison is in lower case, so TRUE and False both count as constants.
            if ((value.ToLower() == bool.TrueString.ToLower()) || (value.ToLower() == bool.FalseString.ToLower()))
                return true;
            // Numeric text is constant, so a lookup key that looks like a number, such as 100, is
            // never passed to getValue.
            if (int.TryParse(value, out _))
                return true;
            if (float.TryParse(value, out _))
                return true;
            return false;
        }
    }

    /// <summary>
    /// http头部参数模型
    /// 兼容http webApi参数
    /// </summary>
    [Serializable]
    public class HttpHeaderParameterModel : HttpParameterModel
    {
        /// <summary>
        /// 字符串格式参数,值保存参数名称 支持{}格式替换，支持使用人功能函数
        /// </summary>
        [Design("传入值", "支持流转数据集中参数名，字符串使用英文引号\"str\" 'str'", PropertyType = "FlowItemKey", Sort = 20)]
        [DataMember]
        public virtual string? ReadParameterName { get; set; }

        /// <summary>
        /// 获取真正参数值
        /// </summary>
        /// <param name="getValue">传入获取值的函数，性能提高确保只计算一次参数值的算法，而不是相同参数名多此计算问题</param>
        /// <returns></returns>
        public override object? GetRealValue(Func<string, object?> getValue)
        {
            // Header values, and query values through inheritance, always convert as String. A
            // looked-up value that is not a quoted string comes back as the same object, so it is
            // not forced to text.
            return GetRealValue(getValue, ReadParameterName, FlowParameterDataType.String);
        }
    }


    /// <summary>
    /// http Query传参模型 Get请求 Query 包括： 头部参数及Query参数
    /// </summary>
    [Serializable]
    public class HttpQueryParameterModel : HttpHeaderParameterModel
    {
    }


    /// <summary>
    /// http body传参模型 POST请求 Body 包括： 头部参数，Query参数及Body参数
    /// </summary>
    [Serializable]
    public class HttpBodyParameterModel : HttpQueryParameterModel
    {
        /// <summary>
        /// 参数数据类型
        /// </summary>
        [Design("类型", "类型", Sort = 10)]
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public virtual FlowParameterDataType DataType { get; set; }


        /// <summary>
        /// 获取真正参数值
        /// </summary>
        /// <param name="getValue">传入获取值的函数，性能提高确保只计算一次参数值的算法，而不是相同参数名多此计算问题</param>
        /// <returns></returns>
        public override object? GetRealValue(Func<string, object?> getValue)
        {
            // Body parameters convert with their declared DataType. Source 3 with DataType Int
            // gives the integer 3, and an unparsable lookup result gives null.
            return GetRealValue(getValue, ReadParameterName, DataType);
        }
    }

    /// <summary>
    /// http响应解析模型，解析结果写入到流转数据集中，按参数名.out 写入
    /// </summary>
    [Serializable]
    public class HttpResponseParameterModel : HttpParameterModel
    {
        /// <summary>
        /// 参数名 结果校值，从响应数据中解析结果 如：从{data:{a:123}} 用data.a 取出123,交给解析参数类型做类型转换
        /// </summary>
        [Design("参数名", "参数名，支持层级，用.分割层级", Sort = 1)]
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public override string ParameterName { get => base.ParameterName; set => base.ParameterName = value; }


        /// <summary>
        /// 参数数据类型
        /// </summary>
        [Design("类型", "类型", Sort = 10)]
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public virtual FlowParameterDataType DataType { get; set; }

        /// <summary>
        /// 解析结果写入流转数据集中，交给后续流程使用
        /// </summary>
        [Design("结果写入", "把结果写入流转数据集中参数名", Sort = 20)]
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        [FlowItemKey]
        public string WriteParameterName { get; set; }

        /// <summary>
        /// 查询返回类型
        /// </summary>
        public Type Type
        {
            // Maps DataType to the CLR type used to convert a parsed response value; Object and
            // any unlisted value both give object.
            get
            {
                //需要具备类型转换能力
                switch (DataType)
                {
                    case FlowParameterDataType.String:
                        return typeof(string);
                    case FlowParameterDataType.Int:
                        return typeof(int);
                    case FlowParameterDataType.Float:
                        return typeof(float);
                    case FlowParameterDataType.Boolean:
                        return typeof(bool);
                    case FlowParameterDataType.Object:
                        return typeof(object);
                    default:
                        return typeof(object);
                }
            }
        }


        /// <summary>
        /// 获取真正参数值
        /// </summary>
        /// <param name="getValue">传入获取值的函数，性能提高确保只计算一次参数值的算法，而不是相同参数名多此计算问题</param>
        /// <returns></returns>
        public override object? GetRealValue(Func<string, object?> getValue)
        {
            // Response parameters supply no outgoing value, so in a collection's ToDictionary each
            // named response parameter maps to null.
            return null;
        }
    }
}
