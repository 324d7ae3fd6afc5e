/*
 * Inherits the interface defaults, so inserted log entries are discarded.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;



namespace TALDAREN.Plugin.FlowManagement.Abstractions.Implements
{
    public class DefaultFlowLogManager : IFlowLogManager
    {
    }
}
