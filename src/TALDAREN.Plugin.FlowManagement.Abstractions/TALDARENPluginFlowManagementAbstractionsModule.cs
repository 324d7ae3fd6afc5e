using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using Volo.Abp.Modularity;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
	public class TALDARENPluginFlowManagementAbstractionsModule
	{
		public TALDARENPluginFlowManagementAbstractionsModule()
		{
		}
	}
}
