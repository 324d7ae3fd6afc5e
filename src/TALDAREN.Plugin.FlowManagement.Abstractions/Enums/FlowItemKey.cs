/*
 * A string-valued enumeration entry for one monitored flow data key. It carries a level, a
 * readable type name for clients, the runtime Type (excluded from JSON) and optional child keys
 * for composite data. The constructor defaults the type to string and builds the Type text through
 * GetTypeName, which recurses into generic arguments and uses GenericTypeName to turn "List`1"
 * into a template.
 */
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 流程监控数据键
    /// </summary>
    public class FlowItemKey: StringEnumeration
    {
        /// <summary>
        /// 流程监控数据级别
        /// </summary>
        public virtual int Level { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// 客户端原值类型
        /// </summary>
        [JsonIgnore]
        public virtual Type ObjectType { get; set; }

        /// <summary>
        /// 复合数据列表
        /// </summary>
        public virtual List<FlowItemKey> FlowItemKeys { get; set; }

        public FlowItemKey():base()
        {
            
        }

        public FlowItemKey(string value, string name, string description = null, Type type = null, List<FlowItemKey> flowItemKeys = null):base(value, name, description)
        {
            // A null type falls back to string, so Type becomes "String".
            this.ObjectType = type ?? typeof(string);
            this.Type = GetTypeName(this.ObjectType);
            this.FlowItemKeys = flowItemKeys;
        }

        /// <summary>
        /// Worked examples: int gives "Int32", int? gives "Nullable&lt;Int32&gt;", and
        /// List&lt;int?&gt; gives "List&lt;Nullable&lt;Int32&gt;&gt;". Only generics with a single
        /// argument are handled here, because Single throws when a type has more than one argument.
        /// </summary>
        protected virtual string GetTypeName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }
            if (type.IsValueType && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var typename = Nullable.GetUnderlyingType(type)?.Name;
                if (!string.IsNullOrWhiteSpace(typename))
                {
                    return $"Nullable<{typename}>";
                }
            }
            // A generic name with no template, such as "Foo`1", comes back unchanged and has no
            // "_Type_" in it, so Replace leaves it as "Foo`1".
            var genericName = this.GenericTypeName(type.Name);
            var argumentName = this.GetTypeName(type.GenericTypeArguments.Single());
            return genericName.Replace("_Type_", argumentName);
        }

        /// <summary>
        /// Only "List`1" is mapped to a template with a "_Type_" placeholder.
        /// </summary>
        protected virtual string GenericTypeName(string name)
        {
            if (name == "List`1")
            {
                return "List<_Type_>";
            }
            return name;
        }
    }
}
