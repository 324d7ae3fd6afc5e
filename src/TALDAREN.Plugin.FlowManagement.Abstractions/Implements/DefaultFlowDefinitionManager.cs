/*
 * Relies wholly on the interface defaults: counts are zero, lists empty and lookups return blank
 * models.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Implements
{
    public class DefaultFlowDefinitionManager : IFlowDefinitionManager
    {
    }
}
