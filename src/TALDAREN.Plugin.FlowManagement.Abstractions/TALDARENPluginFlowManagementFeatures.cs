namespace TALDAREN.Plugin.FlowManagement.Abstractions
{
	/// <summary>
	/// 组件功能列表
	/// 主要是在界面上对组件的可用性或者功能做限定
	/// 长期不用的功能请隐藏，否则能力越来越大越导致使用难度增加
	/// </summary>
	public class TALDARENPluginFlowManagementFeatures
	{
		/// <summary>
		/// 功能点前缀
		/// </summary>
		private const string Prefix = "LMES";

		/// <summary>
		/// 功能组名称
		/// </summary>
		public const string GroupName = Prefix + ".FlowManagement";
		/// <summary>
		/// 启用组件
		/// </summary>
		public const string Enable = GroupName + ".Enable";
		/// <summary>
		/// 是否可以设计流程
		/// </summary>
		public const string FlowDesignEnable = GroupName + ".FlowDesignEnable";
		/// <summary>
		/// 允许配置关联对象
		/// </summary>
		public const string AssociationObjectEnable = GroupName + ".AssociationObjectEnable";

		/// <summary>
		/// 允许配置流程能力
		/// </summary>
		public const string FlowAbilityEnable = GroupName + ".AbilityDesignEnable";

		/// <summary>
		/// 允许配置流程字段
		/// </summary>
		public const string FlowFieldEnable = GroupName + ".FieldDesignEnable";

		/// <summary>
		/// 允许配置流程封装控件
		/// </summary>
		public const string FlowControlEnable = GroupName + ".ControlDesignEnable";
	}
}
