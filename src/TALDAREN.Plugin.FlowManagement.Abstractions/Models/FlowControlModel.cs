/*
 * Describes a control bound to a flow by name and description, extensible through the base
 * object's extra properties.
 */
using Volo.Abp.ObjectExtending;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
	public class FlowControlModel : ExtensibleObject
    {
        /// <summary>
        ///  控件名称
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

    }
}
