/*
 * Describes variables to write during a flow step. Each entry names the target variable and the
 * places its value can come from: a flow context key, a read variable name or a constant. It also
 * holds a Sort order for synchronous sending, and sets whether, and under which key, the value is
 * stored in the flow context too. The collection keys its entries by WriteVariableName, ignoring
 * case, and offers an indexer that creates missing entries and an Add that skips duplicates.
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
/// 下发参数变量
/// </summary>
[Design("下发参数变量", "下发参数变量", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class WriteParameterVariable
{

    /// <summary>
    /// 写入参数变量
    /// </summary>
    public WriteParameterVariable()
    {
    }

    /// <summary>
    /// 写入参数变量
    /// </summary>
    public WriteParameterVariable(string writeVariableName, string writeVariableValue = null, string readParameterName = null, string readVariableName = null, int sort = 0)
    {
        // Only the target name is needed; the value sources stay null and Sort stays 0 unless they
        // are passed in.
        WriteVariableName = writeVariableName;
        WriteVariableValue = writeVariableValue;
        ReadParameterName = readParameterName;
        ReadVariableName = readVariableName;
        Sort = sort;
    }

    #region 基本信息

    /// <summary>
    /// 同步下发时，该参数作为参数下发的顺序
    /// </summary>
    [Design("排序", "排序", Sort = 1)]
    [Category("业务信息")]
    [DataMember]
    public int Sort { get; set; }

    /// <summary>
    /// 指定读取上下文的数据存储，并把该值导入到写入的变量中
    /// </summary>
    [Design("读取流程上下文", "读取流程上下文数据，并写入到变量中", Sort = 2, PropertyType = "FlowItemKey")]
    [Category("业务信息")]
    [DataMember]
    public string ReadParameterName { get; set; }

    /// <summary>
    /// 该参数从流程上下文中获取的readParameter请求参数值，写入ActualValue
    /// </summary>
    [Design("读取变量名", "需要采集数据的变量名", Visible = false, Sort = 3)]
    [Category("业务信息")]
    [DataMember]
    public string ReadVariableName { get; set; }

    /// <summary>
    /// 常量值，直接对该参数赋值
    /// </summary>
    [Design("读取常量值", "读取配置的常量值，并写入到变量中", Sort = 4)]
    [Category("业务信息")]
    [DataMember]
    public string WriteVariableValue { get; set; }

    /// <summary>
    /// 写入的数据变量名
    /// </summary>
    [Design("下发变量名", "需要下发数据的变量名", PropertyType = "Variable", Sort = 5)]
    [Category("业务信息")]
    [Required]
    [DataMember]
    public string WriteVariableName { get; set; }

    /// <summary>
    /// 是否写入上下文，如果写入上下文，可在其他步骤中通过存储标识获得
    /// </summary>
    [Design("写入流程上下文", "写入流转数据集，用于数据流转，可在其他步骤中通过流程上下文标识 获取数据", Sort = 6)]
    [Category("业务信息")]
    [DataMember]
    public bool WriteIntoDataItems { get; set; } = true;

    /// <summary>
    /// 流转数据Key，格式：'***_Value' ，如果为空，将按默认以 '变量名_Value' 作为上下文标识
    /// </summary>
    [Design("流程上下文标识", "流转数据Key，格式：'***_Value' ，如果为空，将按默认以 '变量名_Value' 作为上下文标识", Sort = 7)]
    [Category("业务信息")]
    [FlowItemKey]
    [DataMember]
    public string FlowItemKey { get; set; }

    #endregion
}

/// <summary>
/// 下发参数变量集合
/// </summary>
[Design("下发参数变量集合", "下发参数变量集合", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class WriteParameterVariables : Collection<WriteParameterVariable>
{

    public virtual WriteParameterVariable this[string writeVariableName]
    {
        get
        {
            // Lookup ignores case, so "Temp" finds an entry named "TEMP"; a null name matches an
            // entry whose WriteVariableName is null.
            WriteParameterVariable writeParameterVariable = null;
            foreach (WriteParameterVariable item in Items)
            {
                if (string.Equals(item.WriteVariableName, writeVariableName, StringComparison.InvariantCultureIgnoreCase))
                {
                    writeParameterVariable = item;
                    break;
                }
            }

            if (writeParameterVariable == null)
            {
                // A miss appends a new entry with null value sources, Sort 0 and
                // WriteIntoDataItems true, so merely reading the indexer can grow the collection.
                writeParameterVariable = new WriteParameterVariable(writeVariableName);
                Items.Add(writeParameterVariable);
            }

            return writeParameterVariable;
        }
    }

    public virtual void Add(WriteParameterVariable parameterVariable)
    {
        // Hides Collection<T>.Add; through a Collection<WriteParameterVariable> or interface
        // reference the base Add runs and duplicates are kept. Here a name already present,
        // compared ignoring case, leaves the collection unchanged.
        Items.AddIfNotContains(o => string.Equals(o.WriteVariableName, parameterVariable.WriteVariableName, StringComparison.InvariantCultureIgnoreCase), () => parameterVariable);
    }
}
