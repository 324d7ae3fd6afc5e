using TALDAREN.Plugin.MesSuite.Abstractions.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 流程字段显示类型
    /// </summary>
    public class FlowFiledDisplayType : IntegerEnumeration
    {
        /// <summary>
        /// 构造流程字段显示类型
        /// </summary>
        public FlowFiledDisplayType() : base()
        {

        }

        /// <summary>
        /// 构造流程字段显示类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public FlowFiledDisplayType(int value, string name, string? description = null) : base(value, name, description)
        {

        }

        /// <summary> 不显示 </summary>
        public static FlowFiledDisplayType None = new(0, "None", "无");

        /// <summary> 控制按钮 </summary>
        public static FlowFiledDisplayType Button = new(1, "Button", "控制按钮");

        /// <summary> 读写框 </summary>
        public static FlowFiledDisplayType Input = new(2, "Input", "读写框");

        /// <summary> 只读框 </summary>
        public static FlowFiledDisplayType Text = new(3, "Text", "只读框");
    }
}
