namespace CoreLib;

using System;
using Seldevel.Common;
using Remoting;

/// <summary>
/// Default platform information.
/// </summary>
public class MenuItemDictionary : TreeNodeConverter
{
    /// <summary>
    /// Created once per platform object, so the timestamp is when this instance was built, not when
    /// it is read.
    /// </summary>
    private ConditionEditor aboutInfo = new ConditionEditor(ViewTree.PublishGroup(76364), ViewTree.PublishGroup(76391), DateTime.UtcNow);
    /// <summary>
    /// Information about the product.
    /// </summary>
    public ConditionEditor AboutInfo { get => aboutInfo; set => aboutInfo = value; }
    /// <summary>
    /// The application data folder.
    /// </summary>
    public string AppDataFolder => ViewTree.PublishGroup(76364);
    public string PublishGroup => ViewTree.PublishGroup(76364);
    /// <summary>
    /// The operating system of the product.
    /// </summary>
    public ProductOS ProductOS => ProductOS.NotSpecified;
    public string QuoteDrive => ViewTree.PublishGroup(76364);
    public string NavigateControl => ViewTree.PublishGroup(76364);
    public DialogEditor PP2Platform => DialogEditor.colorInstance;
}
