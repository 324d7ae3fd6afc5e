/*
 * Stores one typed key/value attribute of a single flow step in the same layout as the
 * instance-level attribute: DiscKey names the column holding the value, SetValue chooses it from
 * the runtime type and GetValue reads it back. FlowItem.AddExtAttribute creates rows through
 * CreateExtAttribute.
 */
using System;
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;
using System.ComponentModel.DataAnnotations;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances
{
    public class FlowItemExtAttribute
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        [Key]
        public int Id { get; set; }

        public string ProcID { get; set; }
        /// <summary>
        /// 任务关联ID
        /// </summary>
        public int TaskID { get; set; }


        /// <summary>
        /// 键
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        ///     1:整数；2:小数；3:日期时间；4:全局标识；0:字符串；-1:null
        /// </summary>
        public int DiscKey { get; set; }

        /// <summary>
        /// 字符型数据
        /// </summary>
        public string StringValue { get; set; }

        /// <summary>
        /// 整形数据
        /// </summary>
        public int? IntegerValue { get; set; }

        /// <summary>
        /// 小数数据
        /// </summary>
        public decimal? DoubleValue { get; set; }

        /// <summary>
        /// 日期时间数据
        /// </summary>
        public DateTime? DateTimeValue { get; set; }

        /// <summary>
        /// 全局标识数据
        /// </summary>
        public Guid? GuidValue { get; set; }

        /// <summary>
        /// 结束流程移除
        /// </summary>
        public bool RemoveOnFinished { get; set; }

        public object GetValue()
        {
            // -1 means null was stored; 0 and any unrecognised code are read from StringValue.
            if (this.DiscKey == -1)
            {
                return null;
            }

            switch (DiscKey)
            {
                case 1:
                    {
                        return IntegerValue;
                    }

                case 2:
                    {
                        return DoubleValue;
                    }

                case 3:
                    {
                        return DateTimeValue;
                    }

                case 4:
                    {
                        return GuidValue;
                    }

                default:
                    {
                        return StringValue;
                    }
            }
        }

        public void SetValue(object value)
        {
            if (value == null)
            {
                // A null value only sets DiscKey; earlier column values remain and GetValue
                // ignores them.
                DiscKey = -1;
                return;
            }

            // Only an exact int is stored as an integer; a long such as 5L, a short or an enum
            // value goes to the string branch instead.
            if (value.GetType() == typeof(int))
            {
                DiscKey = 1;
                IntegerValue = (int)value;
            }
            else if (value is decimal || (value is double || value is float) && Math.Abs(Convert.ToDouble(value)) < (double)decimal.MaxValue)
            {
                // Because && binds tighter than ||, a decimal always lands here, while a double or
                // float needs a magnitude below decimal.MaxValue; 1e30, infinity and NaN are
                // stored as text.
                DiscKey = 2;
                DoubleValue = Convert.ToDecimal(value);
            }
            else if (value is DateTime)
            {
                DiscKey = 3;
                DateTimeValue = (DateTime)value;
            }
            else if (value is Guid)
            {
                DiscKey = 4;
                GuidValue = (Guid)value;
            }
            else
            {
                DiscKey = 0;
                var val = value.ToString();

                // Strings longer than 4000 characters keep only their first 4000.
                if (val.Length > 4000)
                {
                    val = val.Substring(0, 4000);
                }
                StringValue = val;
            }
        }

        public static FlowItemExtAttribute CreateExtAttribute(string procId, int taskId, string key, object value, bool removeOnFinished = false)
        {
            // Identity fields are set first, then SetValue fills DiscKey and the matching column.
            FlowItemExtAttribute extattribute = new FlowItemExtAttribute()
            {
                ProcID = procId,
                TaskID = taskId,
                Key = key,
                RemoveOnFinished = removeOnFinished
            };
            extattribute.SetValue(value);
            return extattribute;
        }

    }
}
