/*
 * Holds the runtime state of one flow run: its step items, instance-level extension attributes,
 * timing, status, and the counters AddTask in BusinessProcessflow uses to hand out task IDs and
 * sequence numbers. AddExtAttribute keeps one attribute per key, and GetTraceId derives a GUID
 * ending in ProcID when that forms a valid GUID.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances
{
    public class FlowInstance
    {
        private DateTime? _endTime = null;

        public List<FlowItem> FlowItems { get; set; } = new List<FlowItem>();

        /// <summary>
        /// 扩展属性
        /// </summary>
        public List<ExtAttribute> ExtAttributes { get; set; } = new List<ExtAttribute>();    


        /// <summary>
        /// Leaves ProcID and CancellationTokenSource unset; the public constructor always supplies
        /// a token source.
        /// </summary>
        protected FlowInstance()
        {

        }

        public FlowInstance(string procID, CancellationTokenSource cts = null)
        {
            this.ProcID = procID;
            this.CancellationTokenSource = cts == null ? new CancellationTokenSource() : cts;
        }

        public CancellationTokenSource CancellationTokenSource { get; internal set; }

        public long Id { get; set; }

        /// <summary>
        /// 实例流程关联ID
        /// </summary>
        public string ProcID { get; set; }

        public string TraceId { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string ProcName { get; set; }

        /// <summary>
        /// 流程定义ID
        /// </summary>
        public int? ProcessflowID { get; set; }

        /// <summary>
        /// 流程定义版本
        /// </summary>
        public int? ProcessflowVersion { get; set; }

        /// <summary>
        /// 流程定义文件名称
        /// </summary>
        public string FlowName { get; set; }

        /// <summary>
        /// 流程开始时间
        /// </summary>
        public Stopwatch Stopwatch { get; set; }

        /// <summary>
        /// 流程开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 流程结束时间
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
               _endTime = value;
               // Elapsed time is computed at assignment, so StartTime must be set first: a start
               // of 10:00:00.000 and an end of 10:00:02.500 give 2500, and clearing EndTime clears
               // it.
               ElapsedMilliseconds = _endTime.HasValue ? (long)(_endTime.Value- StartTime).TotalMilliseconds : null;
            }
        }

        /// <summary>
        /// 消耗时间 
        /// </summary>
        public long? ElapsedMilliseconds { get; set; }

        /// <summary>
        /// 流程运行状态
        /// </summary>
        public ProcessflowStatus FlowTag { get; set; }

        /// <summary>
        /// 流程实例ID
        /// </summary>
        public int? FlowItemNewTask { get; set; }
        /// <summary>
        /// 流程步骤实例序号
        /// </summary>
        public int FlowItemNewSeq { get; set; }

        /// <summary>
        /// 流程实例当前活动
        /// </summary>
        public string CurrentActi { get; set; }


        public void AddExtAttribute(int taskId, string key, object value, bool removeOnFinished = false)
        {
            // Every attribute with the same key (case-sensitive) is removed first, so afterwards
            // the list holds exactly one entry for that key.
            ExtAttributes.RemoveAll((x) => { return x.Key == key; });
            ExtAttributes.Add(ExtAttribute.CreateExtAttribute(ProcID, taskId, key, value, removeOnFinished));
        }

        public Guid GetTraceId()
        {
            string guid = Guid.NewGuid().ToString();
            // Replaces the tail of a fresh 36-character GUID string with ProcID, so ProcID "1234"
            // becomes the last four hex digits; a null ProcID or one longer than 36 characters
            // throws, and one that breaks the GUID format falls back to a random GUID.
            var tid = guid.Substring(0, guid.Length - ProcID.Length) + ProcID;
            if (!Guid.TryParse(tid, out Guid traceId))
            {
                return Guid.NewGuid();
            }
            return traceId;
        }
    }
}
