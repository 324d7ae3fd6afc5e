/*
 * Describes one step instance of a flow run: identity and sequence numbers, timing, status, its
 * link to the task that spawned it, and its own typed extension attributes kept one per key.
 */
using System;
using System.Collections.Generic;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using SYC.Flow.Kernel.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances
{
    /// <summary>
    /// 实例步骤
    /// </summary>
    public class FlowItem
    {
        /// <summary>
        /// 实例步骤ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 实例流程关联ID
        /// </summary>
        public string ProcID { get; set; }

        /// <summary>
        /// 实例步骤ID
        /// </summary>
        public int TaskID { get; set; }


        /// <summary>
        /// 流程步骤实例序号
        /// </summary>
        public int TaskSeq { get; set; }

        /// <summary>
        /// 关连任务ID
        /// </summary>
        public string LevelCode
        {
            // Never returns null; an unset level code reads as an empty string.
            get { return _levelCode == null ? string.Empty : _levelCode; }
            set { _levelCode = value; }
        }

        /// <summary>
        /// 实例步骤名称
        /// </summary>
        public string TaskName { get; set; }


        /// <summary>
        /// 流程定义步骤名称
        /// </summary>
        public string Alias { get; set; }


        /// <summary>
        /// 实例步骤开始时间
        /// </summary>
        public DateTime? StartTime { get; set; }

        private DateTime? _finishTime;
        private string _levelCode;

        /// <summary>
        /// 实例步骤完成时间
        /// </summary>
        public DateTime? FinishTime
        {
            get { return _finishTime; }
            set
            {
                _finishTime = value;
                // Set only when both times exist, so StartTime must be assigned first: start
                // 08:00:00 and finish 08:00:01.2 give 1200, while assigning FinishTime before
                // StartTime leaves it null.
                ElapsedMilliseconds = (_finishTime.HasValue && StartTime.HasValue) ? (long)( _finishTime.Value - StartTime.Value ).TotalMilliseconds : null;
            }
        }


        /// <summary>
        /// Written by the FinishTime setter, so a direct assignment is overwritten on the next
        /// FinishTime change.
        /// </summary>
        public long? ElapsedMilliseconds { get; set; }
        /// <summary>
        /// 实例步骤过期时间
        /// </summary>
        public DateTime? ExpiredTime { get; set; }
        /// <summary>
        /// 实例步骤自动完成
        /// </summary>
        public short AutoFinish { get; set; }

        /// <summary>
        /// 流程定义泳道名称
        /// </summary>
        public string PartName { get; set; }

        /// <summary>
        /// 流程定义步骤状态
        /// </summary>
        public FlowItemStatus TaskStat { get; set; }

        /// <summary>
        /// 是否计算时长
        /// </summary>
        public Byte EnableCalculate { get; set; }

        /// <summary>
        /// 流程定义关联任务id
        /// </summary>
        public int? CorTaskID { get; set; }

        /// <summary>
        /// 关键信息标识
        /// </summary>
        public string KeyLabel { get; set; }

        /// <summary>
        /// 实例流程关联ID
        /// </summary>
        public string KeyInfo { get; set; }

        /// <summary>
        /// 流程定义步骤第一个步骤
        /// </summary>
        public int? FirstEntry { get; set; }

        /// <summary>
        /// 选项
        /// </summary>
        public string Choice { get; set; }

        public List<FlowItemExtAttribute> ItemExtAttributes { get; set; } = new List<FlowItemExtAttribute>();

        public void AddExtAttribute(string key, object value, bool removeOnFinished = false)
        {
            // Uses this item's ProcID and TaskID as they are at the call; AddTask in
            // BusinessProcessflow assigns both when the item is added, so attributes created
            // before then keep the earlier values, such as TaskID 0.
            ItemExtAttributes.RemoveAll((x) => { return x.Key == key; });
            ItemExtAttributes.Add(FlowItemExtAttribute.CreateExtAttribute(ProcID, TaskID, key, value, removeOnFinished));
        }

        public void AddExtAttribute(string procID, int taskId, string key, object value, bool removeOnFinished = false)
        {
            // Same replace-by-key rule, but the caller supplies the owning IDs instead of reading
            // them from the item.
            ItemExtAttributes.RemoveAll((x) => { return x.Key == key; });
            ItemExtAttributes.Add(FlowItemExtAttribute.CreateExtAttribute(procID, taskId, key, value, removeOnFinished));
        }
    }
}
