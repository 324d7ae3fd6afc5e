using SYC.Flow.Kernel;
using System.ComponentModel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// http请求方式枚举
    /// </summary>
    public enum FlowHttpMethod
    {
        /// <summary>
        /// GET
        /// </summary>
        [Design("GET"), Description("Http get")]
        HttpGet,

        /// <summary>
        /// POST
        /// </summary>
        [Design("POST"), Description("Http post")]
        HttpPost,

        /// <summary>
        /// PUT
        /// </summary>
        [Design("PUT"), Description("Http put")]
        HttpPut,

        /// <summary>
        /// DELETE
        /// </summary>
        [Design("DELETE"), Description("Http delete")]
        HttpDelete
    }
}
