/*
 * Adds optional filters for free text, name, business type and flow type to the paging and sorting
 * fields it inherits.
 */
using TALDAREN.Plugin.MesSuite.Abstractions.Models;
using System;
using TALDAREN.Plugin.MesSuite.Abstractions.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Models
{
	public class QueryDefinitionsRequest : PagedAndSortedResultRequest
    {
        /// <summary>
        ///  模糊匹配过滤
        /// </summary>
        public string? Filter { get; set; }
        /// <summary>
        ///  流程名称
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public int? BusinessType { get; set; }

        /// <summary>
        /// 流程类型
        /// </summary>
        public int? Type { get; set; }
    }
}
