/*
 * Models a field defined on a flow and builds its export row. The row holds every public property
 * read by reflection, then readable extras for the flow name, display type, field type, and the
 * read-only and required flags.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;
using Volo.Abp.ObjectExtending;


namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
    public class FlowFieldModel : ExtensibleObject
    {
        /// <summary>
        /// 流程Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///  分组
        /// </summary>
        public string? Group { get; set; }

        /// <summary>
        ///  字段名称
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public FlowFiledType Type { get; set; }

        /// <summary>
        /// 界面显示方式
        /// </summary>
        public int? DisplayType { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 关联对象名称
        /// </summary>
        public string? ObjectName { get; set; }

        /// <summary>
        /// 关联对象
        /// </summary>
        public string? ObjectValue { get; set; }

        /// <summary>
        /// 必输
        /// </summary>
        public bool IsRequired { get; set; } = false;

        /// <summary>
        /// 只读
        /// </summary>
        public bool IsReadOnly { get; set; } = false;


        /// <summary>
        /// 变量类型
        /// </summary>
        public string? VariableType { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// 获取导出数据
        /// </summary>
        /// <param name="flowName">流程名称</param>
        /// <returns></returns>
        public Dictionary<string, object?> GetExportData(string flowName)
        {
            var result = new Dictionary<string, object?>();
            // Keys come from the runtime type's public properties, inherited ones included, so raw
            // codes sit beside the readable names added below.
            PropertyInfo[] properties = this.GetType().GetProperties();

            //获取对象的每个公共属性的值
            foreach (PropertyInfo info in properties)
            {
                result.Add(info.Name, info.GetValue(this));
            }

            // TryAdd keeps any existing key, so these extras never replace a reflected property
            // value.
            result.TryAdd("FlowName", flowName);
            // Only the codes 0 to 3 map to a description; any other value, or null, gives null.
            // Example: DisplayType 2 exports the Input description.
            var displayTypeName = DisplayType switch
            {
                0 => FlowFiledDisplayType.None.Description,
                1 => FlowFiledDisplayType.Button.Description,
                2 => FlowFiledDisplayType.Input.Description,
                3 => FlowFiledDisplayType.Text.Description,
                _ => default
            };
            result.TryAdd("DisplayTypeName", displayTypeName);
            // If Type is null, the entry is null rather than an exception being thrown.
            result.TryAdd("TypeName", Type?.Description);
            // Each flag exports as the marker 是 when true and as an empty string, not null, when
            // false.
            result.TryAdd("IsReadOnlyName", IsReadOnly ? "是" : "");
            result.TryAdd("IsRequiredName", IsRequired ? "是" : "");
            return result;
        }
    }
}
