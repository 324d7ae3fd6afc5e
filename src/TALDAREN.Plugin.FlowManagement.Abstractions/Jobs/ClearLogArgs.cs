/*
 * Carries the log file path for a log-clearing job.
 */
namespace TALDAREN.Plugin.FlowManagement.Abstractions.Jobs
{
    public class ClearLogArgs
    {
        /// <summary>
        /// 日志文件路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
