/*
 * Registers the fallback executer, definition manager and log manager as singletons and sets up
 * the flow management options.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Implements;
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using KissUtil;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    public static class TALDARENPluginExtensions
    {
        public static IServiceCollection TryAddFlowManagement(this IServiceCollection services, Action<TALDARENPluginFlowManagementOptions> setupAction = null)
        {
            // TryAdd registers each default only if its service type has no registration yet, so a
            // host registration made beforehand wins.
            services.TryAddSingleton<IMethodExecuter, DefaultMethodExecuter>();
            services.TryAddSingleton<IFlowDefinitionManager, DefaultFlowDefinitionManager>();
            services.TryAddSingleton<IFlowLogManager, DefaultFlowLogManager>();
            // With no setup action, an empty Configure still registers the options. Otherwise the
            // action runs as post-configuration, after every Configure call.
            if (setupAction == null)
                services.AddOptions().Configure<TALDARENPluginFlowManagementOptions>(options =>
                {
                });
            else
                services.AddOptions().PostConfigure(setupAction);

            return services;
        }
    }
}
