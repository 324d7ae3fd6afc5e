/*
 * Holds the extra properties declared for flow definitions. The list starts empty rather than
 * null.
 */
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using System.Collections.Generic;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    public class TALDARENPluginFlowManagementOptions
    {
        //流程定义的扩展属性
        public List<ExtraProperty> FlowDefinitionExtraProperties { get; set; } = new List<ExtraProperty>();
    }
}
