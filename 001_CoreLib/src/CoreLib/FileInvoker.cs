namespace CoreLib;


#region Documentation
/// <summary>
/// Container for system and application specific information.
/// </summary>
#endregion
public static class FileInvoker
{
	#region Member Variables
	/// <summary>
	/// The default platform is built when ProductInfo is first read without one having been set;
	/// the feature set is built when the class is first touched, and replacing the platform later
	/// does not rebuild it.
	/// </summary>
	private static TreeNodeConverter platform;
	private static AssemblyInvoker features = new AssemblyInvoker();
	#endregion

	#region Public static accessors
	/// <summary>
	/// Platform specific component
	/// </summary>
	public static TreeNodeConverter ProductInfo { get => platform ??= new MenuItemDictionary(); private set => platform = value; }
	/// <summary>
	/// Information about the product of the current platform.
	/// </summary>
	public static ConditionEditor PublishGroup => ProductInfo.AboutInfo;
	/// <summary>
	/// Available features.
	/// </summary>
	public static AssemblyInvoker Features { get => features; private set => features = value; }
	#endregion

	#region Public static methods
	#region Documentation
	/// <summary>
	/// This method can used to change the default implementation of platform specific functionality.
	/// </summary>
	#endregion
	public static void QuoteDrive(TreeNodeConverter newPlatform)
	{
		// Replacing the platform changes the product info seen through PublishGroup from then on,
		// because that property reads ProductInfo on every access.
		ProductInfo = newPlatform;
	}
	#endregion
}
