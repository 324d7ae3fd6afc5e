/*
 * Configuration key constants. The private prefix is combined into AppSettingsPrefix, and
 * TranslationFlow extends that, giving "TORTAREL.AppSettings.TranslationFlow".
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.Models;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using SYC.Flow.Kernel;
using System.ComponentModel.DataAnnotations;
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;
using System.Data.Common;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Volo.Abp.ObjectExtending;
using TALDAREN.Unit.RuntimeValue.Models;

namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
    /// <summary>
    /// CMS插件流程管理配置
    /// </summary>
    public static class TALDARENPluginFlowManagementSettings
    {
        /// <summary>
        /// Changing this value changes both public keys built from it.
        /// </summary>
        private const string Prefix = "TORTAREL";

        /// <summary>
        /// 开始参数
        /// </summary>
        public const string AppSettingsPrefix = Prefix + ".AppSettings";

        /// <summary>
        /// 启动流程参数
        /// </summary>
        public const string TranslationFlow = AppSettingsPrefix + ".TranslationFlow";

    }
}
