using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Variables;

/// <summary>
/// 结果参数
/// </summary>
[Design("结果参数", "结果参数", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class ResultParameter
{


    /// <summary>
    /// 参数名
    /// </summary>
    [Design("参数名", "参数名", Sort = 1)]
    [Category("业务信息")] 
    [Required]
    [DataMember]
    public string Name { get; set; }
}


/// <summary>
/// 结果参数集合
/// </summary>
[Design("结果参数集合", "结果参数集合", Sort = 1)]
[Category("业务信息")]
[Serializable]
public class ResultParameterCollection : Collection<ResultParameter> { }
