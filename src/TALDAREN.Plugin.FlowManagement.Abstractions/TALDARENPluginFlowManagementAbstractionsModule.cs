/*
 * An empty module class whose parameterless constructor does nothing.
 */
using TALDAREN.Plugin.MesSuite.Abstractions.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
	public class TALDARENPluginFlowManagementAbstractionsModule
	{
		public TALDARENPluginFlowManagementAbstractionsModule()
		{
		}
	}
}
