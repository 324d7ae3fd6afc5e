/*
 * Holds one named string value from a node's business extension attributes, with flags for copying
 * it into the flow data items under a chosen key; BusinessPropertyCollection groups these values
 * and looks one up by name.
 */
using SYC.Flow.Kernel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    /// <summary>
    /// 业务流程扩展属性，以固定的格式在节点的[表单标识]中填写：
    /// [业务信息]
    /// 扩展属性：key = value; key = value; key = value; ...
    /// [/业务信息] 扩展属性
    /// 本属性扩展相当于灵活的流转数据集，为业务流转提供的附加的必要信息。业务流程执行会话期间，用户节点的所有扩展属性按流程步骤的顺序被执行后，
    /// 会合并保存到流程顶级环节上下文属性集中，为了统一命名规范，保存到流程顶级环节上下文属性集中的key会被调整，格式为：[业务步骤]_[Key]
    /// 设计时示例：BusinessProperty 布尔类型完整类名必须为：System.Boolean，
    /// </summary>
    [Serializable]
    [KnownType(typeof(System.String))]
    [KnownType(typeof(System.DateTime))]
    [KnownType(typeof(System.Single))]
    [Design("扩展属性", "扩展属性", Sort = 1)]
    [Category("业务信息")]
    public class BusinessProperty
    {
        private string _name;
        private string _value;

        [Design("扩展属性名称", "扩展属性名称")]
        [Category("业务信息")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Design("扩展属性值", "扩展属性值")]
        [Category("业务信息")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [Design("写入流程上下文", "写入流转数据集，用于数据流转，可在其他步骤中通过流程上下文标识 获取数据", Sort = 2)]
        [Category("业务信息")]
        [DataMember]
        public bool WriteIntoDataItems { get; set; }


        [Design("流程上下文标识", "流转数据Key，格式：'***_Value' ，如果为空，将按默认 '扩展属性名称_Value' 作为上下文标识", Sort = 3)]
        [Category("业务信息")]
        [FlowItemKeyAttribute]
        [DataMember]
        public string FlowItemKey { get; set; }
    }

    [Serializable]
    public class BusinessPropertyCollection : Collection<BusinessProperty>
    {
        /// <summary>
        /// Linear scan with case-insensitive invariant-culture comparison: "speed" finds a property
        /// named "Speed", duplicate names return the earliest in collection order, a null name
        /// matches the first property whose Name is null, and no match returns null.
        /// </summary>
        public BusinessProperty this[string name]
        {
            get
            {
                foreach (BusinessProperty property in Items)
                {
                    if (string.Equals(property.Name, name, StringComparison.InvariantCultureIgnoreCase))
                        return property;
                }
                return null;
            }
        }
    }
}
