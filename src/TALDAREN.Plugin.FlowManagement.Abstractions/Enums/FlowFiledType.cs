using TALDAREN.Plugin.MesSuite.Abstractions.Enums;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Enums
{
    /// <summary>
    /// 流程字段类型
    /// </summary>
    public class FlowFiledType : IntegerEnumeration
    {
        /// <summary>
        /// 构造流程字段类型
        /// </summary>
        public FlowFiledType() : base()
        {

        }

        /// <summary>
        /// 构造流程字段类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public FlowFiledType(int value, string name, string? description = null) : base(value, name, description)
        {

        }

        /// <summary> 常量 </summary>
        public static FlowFiledType Constant = new(0, "Constant", "常量");

        /// <summary> 变量 </summary>
        public static FlowFiledType Variable = new(1, "Variable", "变量");

        /// <summary> 生成条码 </summary>
        public static FlowFiledType GenerateBarcode = new(2, "GenerateBarcode", "生成条码");

        /// <summary> 解析条码 </summary>
        public static FlowFiledType ParsingBarcode = new(3, "ParsingBarcode", "解析条码");

        /// <summary> 打印机 </summary>
        public static FlowFiledType Printer = new(4, "Printer", "打印机");
    }
}
