namespace AccountCenterV3.Utils.Config
{
	/// <summary>
	/// 产品指定类型
	/// </summary>
	public enum ProductType
	{
		/// <summary>
		/// 单一
		/// </summary>
		Single = 0,
		/// <summary>
		/// 文件类（共享登录）
		/// </summary>
		File = 1,
		/// <summary>
		/// 套装
		/// </summary>
		Combo = 2,
		/// <summary>
		/// 全部（共享登录）
		/// </summary>
		All = 3,
	}
}
