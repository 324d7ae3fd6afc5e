/*
 * Describes variables to read during a flow step, each with an option to store its value in the
 * flow context under a key. The collection keys its entries by VariableName, ignoring case. Its
 * indexer returns the matching entry or appends a new one, and Add skips names already present.
 */
using Microsoft.Extensions.Logging;
using SYC.Flow.Kernel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Volo.Abp.Json;
using Volo.Abp.ObjectExtending;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Variables;

/// <summary>
/// 读取参数变量
/// </summary>
[Design("读取参数变量", "读取参数变量", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class ReadParameterVariable
{

    /// <summary>
    /// 读取参数变量
    /// </summary>
    public ReadParameterVariable()
    {

    }

    /// <summary>
    /// 读取参数变量
    /// </summary>
    public ReadParameterVariable(string variableName)
    {
        VariableName = variableName;
    }

    #region 基本信息

    /// <summary>
    /// 变量名，写变量名时，优先以本变量赋值，如果为空，则以下一步的参数变量写入
    /// </summary>
    [Design("变量名", "需要采集数据的变量名", PropertyType = "Variable", Sort = 1)]
    [Category("业务信息")]
    [Required]
    [DataMember]
    public string VariableName { get; set; }

    /// <summary>
    /// 是否写入上下文，如果写入上下文，可在其他步骤中通过存储标识获得
    /// </summary>
    [Design("写入流程上下文", "写入流转数据集，用于数据流转，可在其他步骤中通过流程上下文标识 获取数据", Sort = 2)]
    [Category("业务信息")]
    [DataMember]
    public bool WriteIntoDataItems { get; set; } = true;

    /// <summary>
    /// 流转数据Key
    /// </summary>
    [Design("流程上下文标识", "流转数据Key，格式：'***_Value' ，如果为空，将按默认 '变量名_Value' 作为上下文标识", Sort = 3)]
    [Category("业务信息")]
    [FlowItemKey]
    [DataMember]
    public string FlowItemKey { get; set; }


    #endregion

}

/// <summary>
/// 读取参数变量集合
/// </summary>
[Design("读取参数变量集合", "读取参数变量集合", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class ReadParameterVariables : Collection<ReadParameterVariable>
{

    public virtual ReadParameterVariable this[string variableName]
    {
        get
        {
            // Reading the indexer changes the collection: on an empty collection, "Temp" appends a
            // new ReadParameterVariable("Temp") with WriteIntoDataItems true, and Count becomes 1.
            ReadParameterVariable readParameterVariable = null;
            foreach (ReadParameterVariable item in Items)
            {
                if (string.Equals(item.VariableName, variableName, StringComparison.InvariantCultureIgnoreCase))
                {
                    readParameterVariable = item;
                    break;
                }
            }

            if (readParameterVariable == null)
            {
                readParameterVariable = new ReadParameterVariable(variableName);
                Items.Add(readParameterVariable);
            }

            return readParameterVariable;
        }
    }

    public virtual void Add(ReadParameterVariable parameterVariable)
    {
        // Hides Collection<T>.Add, so adds made through a base-class or interface reference use
        // the base Add and keep duplicates. Here a name already present, compared ignoring case,
        // leaves the existing entry in place and the argument is not added.
        Items.AddIfNotContains(o => string.Equals(o.VariableName, parameterVariable.VariableName, StringComparison.InvariantCultureIgnoreCase), () => parameterVariable);
    }
}
