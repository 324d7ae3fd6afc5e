/*
 * Models a flow ability and its selectable options. The ability can flatten itself into a
 * name-to-value dictionary for export. Besides its raw properties, the export adds the flow name,
 * a JSON list of option names, values and descriptions, and the description of the option matching
 * the default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Volo.Abp.ObjectExtending;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
    public class FlowAbilityModel : ExtensibleObject
    {
        /// <summary>
        /// 流程Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///  能力名称
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        ///  能力名称
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 默认选项值
        /// </summary>
        public int? DefaultValue { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 可用选项列表
        /// </summary>
        public List<FlowAbilityOptionModel> Options { get; set; } = new List<FlowAbilityOptionModel>();

        /// <summary>
        /// 获取导出数据
        /// </summary>
        /// <param name="flowName">流程名称</param>
        /// <param name="serializer">json解析器</param>
        /// <returns></returns>
        public Dictionary<string, object> GetExportData(string flowName, Volo.Abp.Json.IJsonSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // Reflection runs over the runtime type, so every public property becomes a key,
            // inherited ones such as ExtraProperties included, and Options appears here as the raw
            // list.
            PropertyInfo[] properties = this.GetType().GetProperties();

            //获取对象的每个公共属性的值
            foreach (PropertyInfo info in properties)
            {
                result.Add(info.Name, info.GetValue(this));
            }

            // TryAdd leaves an existing key untouched, so these derived entries never overwrite a
            // reflected property of the same name.
            result.TryAdd("FlowName", flowName);
            result.TryAdd("OptionsNames", serializer.Serialize(Options.Select(x => new { x.Name, x.Value, x.Description })));
            // Options are matched on Value. If DefaultValue is null, or no option has that value,
            // the entry is null. Example: DefaultValue 2 with an option whose Value is 2 and
            // Description is On yields On.
            result.TryAdd("DefaultValueName", Options.FirstOrDefault(x => x.Value == DefaultValue)?.Description);
            return result;
        }
    }

    public class FlowAbilityOptionModel : ExtensibleObject
    {
        /// <summary>
        /// 流程Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///  选项值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        ///  选项名称
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }
    }
}
