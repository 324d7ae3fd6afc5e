using System;
using System.Collections.Generic;
using TALDAREN.Plugin.FlowManagement.Abstractions.Enums;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using Volo.Abp.ObjectExtending;
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
    /// <summary>
    /// A definition is identified by Type plus a nullable Version, the same keys that GetAsync and
    /// FindAsync take.
    /// </summary>
    public class FlowDefinitionModel: ExtensibleObject
    {
        /// <summary>
        /// 流程Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 流程类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 流程版本
        /// </summary>
        public int? Version { get; set; }
        /// <summary>
        ///  流程名称
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 是否禁用
        /// </summary>
        public bool? IsDisabled { get; set; }

        /// <summary>
        /// 是否静态
        /// </summary>
        public bool? IsStatic { get; set; }

        /// <summary>
        /// 是否在流程生产界面显示
        /// </summary>
        public bool? IsVisible { get; set; }

        /// <summary>
        /// 是否可以流程设计
        /// </summary>

        public bool? FlowDesign { get; set; }

        /// <summary>
        ///  关联对象(工艺，产品，物料)
        /// </summary>
        public List<AssociationObject>? AssociationObjects { get; set; }

        /// <summary>
        ///  流程内容
        /// </summary>
        public string? Content { get; set; }

        /// <summary>
        ///  文件路径
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public FlowBusinessType BusinessType { get; set; }

        /// <summary>
        /// These three lists start empty, never null, so callers can iterate them without checks.
        /// AssociationObjects, by contrast, may be null.
        /// </summary>
        public List<FlowAbilityModel> Abilitys { get; set; } = new List<FlowAbilityModel>();
        public List<FlowFieldModel> Fields { get; set; } = new List<FlowFieldModel>();
        public List<FlowControlModel> Controls { get; set; } = new List<FlowControlModel>();
    }
}
