using TALDAREN.Plugin.MesSuite.Abstractions.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 流程业务类型
    /// </summary>
    public class FlowBusinessType : IntegerEnumeration
    {
        /// <summary>
        /// 构造流程业务类型
        /// </summary>
        public FlowBusinessType() : base()
        {

        }

        /// <summary>
        /// 构造流程业务类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public FlowBusinessType(int value, string name, string? description = null) : base(value, name, description)
        {

        }

        /// <summary> 其他交互 </summary>
        public static FlowBusinessType Other = new(0, "Other", "其他交互");

        /// <summary> 进出站交互 </summary>
        public static FlowBusinessType Standard = new(1, "Standard", "进出站交互");

        /// <summary> 进站交互 </summary>
        public static FlowBusinessType Inbound = new(2, "Inbound", "进站交互");

        /// <summary> 出站交互 </summary>
        public static FlowBusinessType Outbound = new(3, "Outbound", "出站交互");

        /// <summary> 生成码 </summary>
        public static FlowBusinessType GenerateCode = new(4, "GenerateCode", "生成码");

        /// <summary> SOP控制 </summary>
        public static FlowBusinessType SopControl = new(5, "SopControl", "SOP控制");

        /// <summary> 物料检测  </summary>
        public static FlowBusinessType MaterialVerification = new(6, "MaterialVerification", "物料检测");

        /// <summary> 配方下发流程 </summary>
        public static FlowBusinessType FormulaDistribution = new(7, "FormulaDistribution", "配方下发流程");

        /// <summary> 点检 </summary>
        public static FlowBusinessType Inspection = new(8, "Inspection", "点检");

        /// <summary> 物料扣减 </summary>
        public static FlowBusinessType MaterialDeduction = new(9, "MaterialDeduction", "物料扣减");

        /// <summary> 标签打印 </summary>
        public static FlowBusinessType LabelPrint = new(10, "LabelPrint", "标签打印");
    }
}
