/*
 * Event payloads carrying a flow step item; AddTask in BusinessProcessflow raises TaskAdded with
 * one FlowItemEventArgs per added row.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    public class FlowItemEventArgs : EventArgs
    {
        public FlowItem FlowItemRow
        { get; set; }
    }

    public class FlowItemUpdatedEventArgs : FlowItemEventArgs
    {
        public FlowItem OldFlowItemRow
        { get; set; }
        public string[] PropertyNames
        { get; set; }
    }
}
