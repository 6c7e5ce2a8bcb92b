/*
 * Groups stateless one-method helpers. Each class's PublishGroup wraps a single language
 * operation: an as-based type test, a checked cast, a type-handle lookup, a comparison, a
 * subtraction or scaling, an array allocation, an array-length read, a string concatenation, or a
 * reset of a ref variable to a default. No class holds a field and none calls another, so each
 * result depends only on the arguments. The as-based helpers return null on a type mismatch, while
 * the cast-based ones throw InvalidCastException. Swapping one kind for the other changes how
 * callers must handle failure.
 */
namespace IxdaRex
{
    /// <summary>
    /// Returns the argument typed as CheckableControlHtmlElement when its runtime type is that type
    /// or derives from it. Otherwise, including for a null argument, it returns null and never
    /// throws.
    /// </summary>
    internal sealed class ResourceSerializerSymbolDictionary
    {
        internal static Seldevel.ScriptedDOMPage.CheckableControlHtmlElement PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.ScriptedDOMPage.CheckableControlHtmlElement;
        }
    }

    /// <summary>
    /// The same as-based test for IPv4Packet: any other object yields null, so callers must check
    /// the result before use.
    /// </summary>
    internal sealed class ResourceService
    {
        internal static PacketDotNet.IPv4Packet PublishGroup(object colorInstance)
        {
            return colorInstance as PacketDotNet.IPv4Packet;
        }
    }

    /// <summary>
    /// Checked cast to ButtonBase. A null argument comes back as null, but a non-null object of an
    /// unrelated type throws InvalidCastException, unlike the as-based helpers.
    /// </summary>
    internal sealed class SelectionDictionarySymbolDictionary
    {
        internal static System.Windows.Controls.Primitives.ButtonBase PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.Primitives.ButtonBase)colorInstance;
        }
    }

    /// <summary>
    /// Checked cast to ToolWindow. It passes null through and throws InvalidCastException on a
    /// mismatch.
    /// </summary>
    internal sealed class SelectionHelperSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.Docking.ToolWindow PublishGroup(object colorInstance)
        {
            return (ActiproSoftware.Windows.Controls.Docking.ToolWindow)colorInstance;
        }
    }

    /// <summary>
    /// Checked cast to Grid. Another Panel, such as a StackPanel, throws even though it is also a
    /// Panel.
    /// </summary>
    internal sealed class SelectionManager
    {
        internal static System.Windows.Controls.Grid PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.Grid)colorInstance;
        }
    }

    /// <summary>
    /// Returns the runtime handle of TreeNodeSerializer. The handle is the same on every call
    /// within a process and converts back to a Type with Type.GetTypeFromHandle.
    /// </summary>
    internal sealed class SelectionOptionsSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(TreeNodeSerializer).TypeHandle;
        }
    }

    /// <summary>
    /// as-based test for BookmarkLoader; it yields null on a mismatch.
    /// </summary>
    internal sealed class SelectionStreamSymbolDictionary
    {
        internal static CoreLib.BookmarkLoader PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.BookmarkLoader;
        }
    }

    /// <summary>
    /// Checked cast to CheckBox. A class derived from CheckBox passes, but a plain ToggleButton
    /// throws.
    /// </summary>
    internal sealed class SelectionTreeSymbolDictionary
    {
        internal static System.Windows.Controls.CheckBox PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.CheckBox)colorInstance;
        }
    }

    internal sealed class ServerDesignerSymbolDictionary
    {
        internal static System.Windows.Controls.ItemsControl PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ItemsControl)colorInstance;
        }
    }

    internal sealed class ServerLayoutSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(Seldevel.Utils.TimeSpanParser).TypeHandle;
        }
    }

    /// <summary>
    /// Subtracts the second TimeSpan from the first. For example, (5 s, 2 s) gives 3 s and (2 s, 5
    /// s) gives -3 s. A result outside TimeSpan's range throws OverflowException.
    /// </summary>
    internal sealed class ServerQueueSymbolDictionary
    {
        internal static System.TimeSpan PublishGroup(System.TimeSpan colorInstance, System.TimeSpan nextAddress)
        {
            return colorInstance - nextAddress;
        }
    }

    internal sealed class ServerServiceSymbolDictionary
    {
        internal static CoreLib.MenuLoader PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.MenuLoader;
        }
    }

    /// <summary>
    /// Value equality of two Guids: all 16 bytes must match. Guid is a struct, so there is no null
    /// case.
    /// </summary>
    internal sealed class ServerSetSymbolDictionary
    {
        internal static bool PublishGroup(System.Guid colorInstance, System.Guid nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }

    internal sealed class ServerStack
    {
        internal static PacketDotNet.IPPacket PublishGroup(object colorInstance)
        {
            return colorInstance as PacketDotNet.IPPacket;
        }
    }

    /// <summary>
    /// Checked cast to ContentControl. Button and Window both derive from it and pass.
    /// </summary>
    internal sealed class SolutionAttributeSymbolDictionary
    {
        internal static System.Windows.Controls.ContentControl PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ContentControl)colorInstance;
        }
    }

    /// <summary>
    /// Returns the array length widened to nuint. Length is never negative, so the value is kept:
    /// three elements give 3. A null array throws NullReferenceException.
    /// </summary>
    internal sealed class SolutionCollectionSymbolDictionary
    {
        internal static nuint PublishGroup(Seldevel.NetworkDiscovery.DeviceInfoColumnType[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    /// <summary>
    /// Allocates a RegistryView array with every slot at RegistryView.Default. A length of zero
    /// gives an empty array, and a negative length throws OverflowException.
    /// </summary>
    internal sealed class SolutionEventArgs
    {
        internal static Microsoft.Win32.RegistryView[] PublishGroup(int colorInstance)
        {
            return new Microsoft.Win32.RegistryView[colorInstance];
        }
    }

    /// <summary>
    /// Handle of System.Exception itself, not of any type derived from it.
    /// </summary>
    internal sealed class SolutionInvoker
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Exception).TypeHandle;
        }
    }

    internal sealed class SolutionQueueSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(FileScope).TypeHandle;
        }
    }

    internal sealed class SolutionStackSymbolDictionary
    {
        internal static WindowList PublishGroup(object colorInstance)
        {
            return (WindowList)colorInstance;
        }
    }

    /// <summary>
    /// Joins the three strings in order. A null part counts as empty, so ("a", null, "c") yields
    /// "ac", and three nulls give an empty string, never null.
    /// </summary>
    internal sealed class StoreCollection
    {
        internal static string PublishGroup(string colorInstance, string nextAddress, string rootNode)
        {
            return colorInstance + nextAddress + rootNode;
        }
    }

    /// <summary>
    /// Allocates an array of the given length whose elements start at the type's default until the
    /// caller fills them.
    /// </summary>
    internal sealed class StoreContextSymbolDictionary
    {
        internal static Seldevel.Settings.BaseConfiguration[] PublishGroup(int colorInstance)
        {
            return new Seldevel.Settings.BaseConfiguration[colorInstance];
        }
    }

    /// <summary>
    /// True when the first Version equals or comes after the second. Components compare in the
    /// order major, minor, build, revision, and an undefined component ranks below zero. So 1.2
    /// &gt;= 1.2.0 is false.
    /// </summary>
    internal sealed class StoreFactorySymbolDictionary
    {
        internal static bool PublishGroup(System.Version colorInstance, System.Version nextAddress)
        {
            return colorInstance >= nextAddress;
        }
    }

    /// <summary>
    /// as-based test for TextBox; it yields null for any other control.
    /// </summary>
    internal sealed class StoreHelperSymbolDictionary
    {
        internal static System.Windows.Controls.TextBox PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.TextBox;
        }
    }

    /// <summary>
    /// True when the first DateTime is at or before the second. Only Ticks are compared and Kind is
    /// ignored, so a UTC value and a local value with equal ticks count as equal.
    /// </summary>
    internal sealed class StoreInvokerSymbolDictionary
    {
        internal static bool PublishGroup(System.DateTime colorInstance, System.DateTime nextAddress)
        {
            return colorInstance <= nextAddress;
        }
    }

    /// <summary>
    /// Replaces the caller's variable with a new ActionScope from its parameterless constructor.
    /// The previous value is not disposed or changed; the variable simply stops referring to it.
    /// </summary>
    internal sealed class StoreLayout
    {
        internal static void PublishGroup(ref ActionScope colorInstance)
        {
            colorInstance = new ActionScope();
        }
    }

    /// <summary>
    /// Clears the caller's nullable CollectorStatus so that HasValue becomes false, the same as
    /// assigning null.
    /// </summary>
    internal sealed class StoreSetSymbolDictionary
    {
        internal static void PublishGroup(ref System.Nullable<Seldevel.Controller.CollectorStatus> colorInstance)
        {
            colorInstance = new System.Nullable<Seldevel.Controller.CollectorStatus>();
        }
    }

    /// <summary>
    /// as-based test against an interface: any object whose class implements ISummaryDetails
    /// passes, and any other object yields null.
    /// </summary>
    internal sealed class StoreSiteSymbolDictionary
    {
        internal static Seldevel.Model.ISummaryDetails PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.Model.ISummaryDetails;
        }
    }

    internal sealed class StoreTokenSymbolDictionary
    {
        internal static System.Windows.Media.TranslateTransform PublishGroup(object colorInstance)
        {
            return (System.Windows.Media.TranslateTransform)colorInstance;
        }
    }

    internal sealed class StoreTreeSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(IxdaRex.WPF.TraceCommands).TypeHandle;
        }
    }

    /// <summary>
    /// Handle of IxdaRex.WPF.SummaryWindowDetails. This is a different type from the
    /// Seldevel.ViewModel.SummaryWindowDetails used further down, despite the shared simple name.
    /// </summary>
    internal sealed class StreamCollectionSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(IxdaRex.WPF.SummaryWindowDetails).TypeHandle;
        }
    }

    internal sealed class StreamConverterSymbolDictionary
    {
        internal static System.Windows.Controls.TreeViewItem PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.TreeViewItem)colorInstance;
        }
    }

    internal sealed class StreamListSymbolDictionary
    {
        /// <summary>
        /// Resets the awaiter to its default, which holds no task. The task it referred to is then
        /// no longer reachable through this variable.
        /// </summary>
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Licensing.RemoteLicense> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Licensing.RemoteLicense>();
        }
    }

    internal sealed class StreamQueue
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(IxdaRex.WPF.AppArguments).TypeHandle;
        }
    }

    internal sealed class StreamSerializerSymbolDictionary
    {
        internal static System.Windows.UIElement PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.UIElement;
        }
    }

    /// <summary>
    /// Clears the nullable LicenseStatusMode so that HasValue becomes false.
    /// </summary>
    internal sealed class StreamServiceSymbolDictionary
    {
        internal static void PublishGroup(ref System.Nullable<Seldevel.Licensing.LicenseStatusMode> colorInstance)
        {
            colorInstance = new System.Nullable<Seldevel.Licensing.LicenseStatusMode>();
        }
    }

    /// <summary>
    /// Concatenates three objects using each one's ToString, and a null contributes nothing. For
    /// example, (1, null, true) yields "1True".
    /// </summary>
    internal sealed class StreamStackSymbolDictionary
    {
        internal static string PublishGroup(object colorInstance, object nextAddress, object rootNode)
        {
            return string.Concat(colorInstance, nextAddress, rootNode);
        }
    }

    internal sealed class StubCollectionSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(AspectInfo).TypeHandle;
        }
    }

    /// <summary>
    /// Resets an awaiter over an array of string sequences to its default, dropping its task
    /// reference.
    /// </summary>
    internal sealed class StubEventArgsSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<System.Collections.Generic.IEnumerable<string>[]> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<System.Collections.Generic.IEnumerable<string>[]>();
        }
    }

    /// <summary>
    /// as-based test against the IEditorDocument interface; any object that does not implement it
    /// yields null.
    /// </summary>
    internal sealed class StubSerializerSymbolDictionary
    {
        internal static ActiproSoftware.Text.IEditorDocument PublishGroup(object colorInstance)
        {
            return colorInstance as ActiproSoftware.Text.IEditorDocument;
        }
    }

    internal sealed class StubStream
    {
        internal static System.Windows.Controls.TextBlock PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.TextBlock)colorInstance;
        }
    }

    /// <summary>
    /// as-based test for Exception. Any derived exception, such as InvalidOperationException,
    /// passes, and a non-exception object yields null.
    /// </summary>
    internal sealed class SymbolDictionarySymbolDictionary
    {
        internal static System.Exception PublishGroup(object colorInstance)
        {
            return colorInstance as System.Exception;
        }
    }

    internal sealed class SymbolHelper
    {
        internal static Seldevel.PacketGenerator.PacketInformation PublishGroup(object colorInstance)
        {
            return (Seldevel.PacketGenerator.PacketInformation)colorInstance;
        }
    }

    /// <summary>
    /// Checked cast to System.Delegate. Every delegate instance, multicast ones included, passes,
    /// so only non-delegate objects throw.
    /// </summary>
    internal sealed class SymbolManager
    {
        internal static System.Delegate PublishGroup(object colorInstance)
        {
            return (System.Delegate)colorInstance;
        }
    }

    internal sealed class SymbolServiceSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<string> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<string>();
        }
    }

    internal sealed class SymbolSetSymbolDictionary
    {
        internal static System.Windows.Controls.GridView PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.GridView;
        }
    }

    /// <summary>
    /// Checked cast to PropertyChangedEventHandler. Delegate types do not convert by signature, so
    /// an instance of any other delegate type throws.
    /// </summary>
    internal sealed class TemplateAttributeSymbolDictionary
    {
        internal static System.ComponentModel.PropertyChangedEventHandler PublishGroup(object colorInstance)
        {
            return (System.ComponentModel.PropertyChangedEventHandler)colorInstance;
        }
    }

    internal sealed class TemplateEditorSymbolDictionary
    {
        internal static AssistantQueue PublishGroup(object colorInstance)
        {
            return (AssistantQueue)colorInstance;
        }
    }

    /// <summary>
    /// Inequality by Ticks alone, so two values that differ only in Kind count as equal and the
    /// result is false.
    /// </summary>
    internal sealed class TemplateHelperSymbolDictionary
    {
        internal static bool PublishGroup(System.DateTime colorInstance, System.DateTime nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }

    /// <summary>
    /// Allocates a string array whose elements are all null, not empty strings. For example, a
    /// length of 3 gives three nulls.
    /// </summary>
    internal sealed class TemplateOptions
    {
        internal static string[] PublishGroup(int colorInstance)
        {
            return new string[colorInstance];
        }
    }

    internal sealed class TemplateResolverSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Persistence.ISquad> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Persistence.ISquad>();
        }
    }

    internal sealed class TextFileHelperSymbolDictionary
    {
        internal static System.Windows.DependencyObject PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.DependencyObject;
        }
    }

    internal sealed class TextFileProviderSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.ComponentModel.DescriptionAttribute).TypeHandle;
        }
    }

    /// <summary>
    /// Checked cast to the non-generic IComparer. An object implementing only IComparer&lt;T&gt;
    /// throws.
    /// </summary>
    internal sealed class TextFileQueueSymbolDictionary
    {
        internal static System.Collections.IComparer PublishGroup(object colorInstance)
        {
            return (System.Collections.IComparer)colorInstance;
        }
    }

    internal sealed class TextFileSerializerSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Model.IMagnetoConnectionInfo> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Model.IMagnetoConnectionInfo>();
        }
    }

    internal sealed class TextFileSiteSymbolDictionary
    {
        internal static Seldevel.Settings.BaseConfiguration PublishGroup(object colorInstance)
        {
            return (Seldevel.Settings.BaseConfiguration)colorInstance;
        }
    }

    /// <summary>
    /// Uses Uri's overloaded inequality operator, which compares URI contents rather than object
    /// references. Two nulls count as equal, so the result is false.
    /// </summary>
    internal sealed class TextFileStreamSymbolDictionary
    {
        internal static bool PublishGroup(System.Uri colorInstance, System.Uri nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }

    internal sealed class TextFileTokenSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.Docking.TabbedMdiHost PublishGroup(object colorInstance)
        {
            return (ActiproSoftware.Windows.Controls.Docking.TabbedMdiHost)colorInstance;
        }
    }

    internal sealed class TextFileTreeSymbolDictionary
    {
        internal static NetworkDictionary PublishGroup(object colorInstance)
        {
            return (NetworkDictionary)colorInstance;
        }
    }

    /// <summary>
    /// Moves a DateTime back by the TimeSpan and keeps its Kind. For example, 10:00 minus 90
    /// minutes gives 08:30. A result outside the MinValue to MaxValue range throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal sealed class ToolbarLayout
    {
        internal static System.DateTime PublishGroup(System.DateTime colorInstance, System.TimeSpan nextAddress)
        {
            return colorInstance - nextAddress;
        }
    }

    internal sealed class ToolbarOptionsSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Controller.ICollector> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Controller.ICollector>();
        }
    }

    internal sealed class ToolbarScopeSymbolDictionary
    {
        internal static System.Windows.Shapes.Polygon PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Shapes.Polygon;
        }
    }

    internal sealed class ToolboxEditorSymbolDictionary
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<System.IO.FileStream> colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter<System.IO.FileStream>();
        }
    }

    /// <summary>
    /// Allocates a JsonConverter array with every slot null. A negative length throws
    /// OverflowException.
    /// </summary>
    internal sealed class ToolboxProvider
    {
        internal static Newtonsoft.Json.JsonConverter[] PublishGroup(int colorInstance)
        {
            return new Newtonsoft.Json.JsonConverter[colorInstance];
        }
    }

    internal sealed class ToolboxResolverSymbolDictionary
    {
        internal static System.Windows.FrameworkElement[] PublishGroup(int colorInstance)
        {
            return new System.Windows.FrameworkElement[colorInstance];
        }
    }

    internal sealed class ToolboxSite
    {
        internal static Seldevel.Alerts.AlertTarget[] PublishGroup(int colorInstance)
        {
            return new Seldevel.Alerts.AlertTarget[colorInstance];
        }
    }

    /// <summary>
    /// Handle of SecurityIdentifier, resolved without creating any instance.
    /// </summary>
    internal sealed class ToolboxType
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Security.Principal.SecurityIdentifier).TypeHandle;
        }
    }

    internal sealed class TreeNodeContextSymbolDictionary
    {
        /// <summary>
        /// Checked cast to the NotifyCollectionChangedEventHandler delegate type.
        /// </summary>
        internal static System.Collections.Specialized.NotifyCollectionChangedEventHandler PublishGroup(object colorInstance)
        {
            return (System.Collections.Specialized.NotifyCollectionChangedEventHandler)colorInstance;
        }
    }

    /// <summary>
    /// Widens a MenuList array's length to nuint. A null array throws NullReferenceException.
    /// </summary>
    internal sealed class TreeNodeEditorSymbolDictionary
    {
        internal static nuint PublishGroup(MenuList[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class TreeNodeEventArgsSymbolDictionary
    {
        /// <summary>
        /// Resets the variable to new Rect(), a zero-size rectangle at (0,0). This is not
        /// Rect.Empty, whose width and height are negative infinity, so IsEmpty is false
        /// afterwards.
        /// </summary>
        internal static void PublishGroup(ref System.Windows.Rect colorInstance)
        {
            colorInstance = new System.Windows.Rect();
        }
    }

    internal sealed class TreeNodeFactorySymbolDictionary
    {
        /// <summary>
        /// Scales both components by the factor. For example, (2, -3) times 1.5 gives (3, -4.5),
        /// and a factor of zero yields (0, 0).
        /// </summary>
        internal static System.Windows.Vector PublishGroup(System.Windows.Vector colorInstance, double nextAddress)
        {
            return colorInstance * nextAddress;
        }
    }

    internal sealed class TreeNodeLayoutSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.DataGrid.ThemedDataGrid PublishGroup(object colorInstance)
        {
            return (ActiproSoftware.Windows.Controls.DataGrid.ThemedDataGrid)colorInstance;
        }
    }

    internal sealed class TreeNodeLoader
    {
        internal static WindowsUdpSettings PublishGroup(object colorInstance)
        {
            return colorInstance as WindowsUdpSettings;
        }
    }

    internal sealed class TreeNodeResolver
    {
        /// <summary>
        /// Returns the object when its class implements IDisposable, otherwise null, so a caller
        /// can dispose only when the result is non-null.
        /// </summary>
        internal static System.IDisposable PublishGroup(object colorInstance)
        {
            return colorInstance as System.IDisposable;
        }
    }

    internal sealed class TreeNodeSiteSymbolDictionary
    {
        /// <summary>
        /// Compares X and Y as exact doubles. Coordinates that are nearly equal after arithmetic
        /// can compare unequal, and a NaN coordinate never matches.
        /// </summary>
        internal static bool PublishGroup(System.Windows.Point colorInstance, System.Windows.Point nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }

    internal sealed class TreeNodeTokenSymbolDictionary
    {
        internal static CoreLib.EditorManager PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.EditorManager;
        }
    }

    internal sealed class VectorContextSymbolDictionary
    {
        internal static NodeStack PublishGroup(object colorInstance)
        {
            return (NodeStack)colorInstance;
        }
    }

    internal sealed class VectorDesigner
    {
        internal static nuint PublishGroup(System.Windows.Documents.Adorner[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class VectorDictionary
    {
        /// <summary>
        /// Checked cast to EventHandler&lt;PacketInformation&gt;. A handler declared for another
        /// argument type throws.
        /// </summary>
        internal static System.EventHandler<Seldevel.PacketGenerator.PacketInformation> PublishGroup(object colorInstance)
        {
            return (System.EventHandler<Seldevel.PacketGenerator.PacketInformation>)colorInstance;
        }
    }

    internal sealed class VectorEditorSymbolDictionary
    {
        /// <summary>
        /// as-based test for ObjectDisposedException; other exceptions, including its base
        /// InvalidOperationException, yield null.
        /// </summary>
        internal static System.ObjectDisposedException PublishGroup(object colorInstance)
        {
            return colorInstance as System.ObjectDisposedException;
        }
    }

    internal sealed class VectorFactorySymbolDictionary
    {
        internal static IxdaRex.WPF.HopRow PublishGroup(object colorInstance)
        {
            return colorInstance as IxdaRex.WPF.HopRow;
        }
    }

    internal sealed class VectorOptionsSymbolDictionary
    {
        internal static nuint PublishGroup(Seldevel.Persistence.ISessionSnapshot[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class VectorProviderSymbolDictionary
    {
        internal static Microsoft.AspNetCore.Connections.ConnectionResetException PublishGroup(object colorInstance)
        {
            return colorInstance as Microsoft.AspNetCore.Connections.ConnectionResetException;
        }
    }

    internal sealed class VectorQueueSymbolDictionary
    {
        internal static System.Net.WebException PublishGroup(object colorInstance)
        {
            return colorInstance as System.Net.WebException;
        }
    }

    internal sealed class VectorSerializer
    {
        /// <summary>
        /// Ordinal, case-sensitive string equality: "a" and "A" differ, two nulls are equal, and
        /// null never equals an empty string.
        /// </summary>
        internal static bool PublishGroup(string colorInstance, string nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }

    internal sealed class VectorStackSymbolDictionary
    {
        /// <summary>
        /// Handle of System.Object, the root type that every other handle in this group derives
        /// from.
        /// </summary>
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(object).TypeHandle;
        }
    }

    internal sealed class VectorStreamSymbolDictionary
    {
        /// <summary>
        /// as-based test for Seldevel.ViewModel.SummaryWindowDetails, which is distinct from the
        /// IxdaRex.WPF type of the same simple name.
        /// </summary>
        internal static Seldevel.ViewModel.SummaryWindowDetails PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.ViewModel.SummaryWindowDetails;
        }
    }

    internal sealed class VectorTreeSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Windows.RoutedEventHandler).TypeHandle;
        }
    }

    internal sealed class VectorTypeSymbolDictionary
    {
        internal static ProjectLayout PublishGroup(object colorInstance)
        {
            return (ProjectLayout)colorInstance;
        }
    }

    internal sealed class ViewContextSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(IxdaRex.WPF.TraceWindowDetails).TypeHandle;
        }
    }

    internal sealed class ViewConverterSymbolDictionary
    {
        /// <summary>
        /// Resets the non-generic TaskAwaiter to its default, which holds no task.
        /// </summary>
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter colorInstance)
        {
            colorInstance = new System.Runtime.CompilerServices.TaskAwaiter();
        }
    }

    internal sealed class ViewDesignerSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Windows.Controls.DataGridCell).TypeHandle;
        }
    }

    internal sealed class ViewDictionarySymbolDictionary
    {
        internal static EmailTemplateDialog PublishGroup(object colorInstance)
        {
            return (EmailTemplateDialog)colorInstance;
        }
    }

    internal sealed class ViewLayoutSymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Collections.IList).TypeHandle;
        }
    }

    internal sealed class ViewManagerSymbolDictionary
    {
        internal static ActiproSoftware.Text.Lexing.Implementation.DynamicLexer PublishGroup(object colorInstance)
        {
            return colorInstance as ActiproSoftware.Text.Lexing.Implementation.DynamicLexer;
        }
    }

    internal sealed class ViewStreamSymbolDictionary
    {
        /// <summary>
        /// Widens the EventInfo array's length to nuint. A null array throws
        /// NullReferenceException.
        /// </summary>
        internal static nuint PublishGroup(System.Reflection.EventInfo[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class ViewTypeSymbolDictionary
    {
        internal static nuint PublishGroup(System.Reflection.FieldInfo[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class WindowDictionarySymbolDictionary
    {
        internal static System.RuntimeTypeHandle PublishGroup()
        {
            return typeof(AngleSharp.Configuration).TypeHandle;
        }
    }

    internal sealed class WindowInfoSymbolDictionary
    {
        /// <summary>
        /// Checked cast to DialogResolver, the callback type that takes two long counts.
        /// </summary>
        internal static DialogResolver PublishGroup(object colorInstance)
        {
            return (DialogResolver)colorInstance;
        }
    }

    internal sealed class WindowManagerSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.PropertyGrid.PropertyGrid PublishGroup(object colorInstance)
        {
            return (ActiproSoftware.Windows.Controls.PropertyGrid.PropertyGrid)colorInstance;
        }
    }

    internal sealed class WindowResolverSymbolDictionary
    {
        /// <summary>
        /// Equality by Ticks only, so the same instant stamped with different Kind values compares
        /// equal.
        /// </summary>
        internal static bool PublishGroup(System.DateTime colorInstance, System.DateTime nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }

    internal sealed class WindowSerializerSymbolDictionary
    {
        /// <summary>
        /// TimeSpan inequality compares Ticks, so 60 seconds and 1 minute are equal and the result
        /// is false.
        /// </summary>
        internal static bool PublishGroup(System.TimeSpan colorInstance, System.TimeSpan nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }

    internal sealed class XmlFileContextSymbolDictionary
    {
        internal static System.Windows.Controls.TabControl PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.TabControl;
        }
    }

    internal sealed class XmlFileDictionarySymbolDictionary
    {
        /// <summary>
        /// Allocates an AlertLogEntryModel array with every slot null.
        /// </summary>
        internal static IxdaRex.WPF.Alerts.AlertLogEntryModel[] PublishGroup(int colorInstance)
        {
            return new IxdaRex.WPF.Alerts.AlertLogEntryModel[colorInstance];
        }
    }

    internal sealed class XmlFileEditor
    {
        /// <summary>
        /// as-based test for IcmpV4Packet; any other packet object yields null.
        /// </summary>
        internal static PacketDotNet.IcmpV4Packet PublishGroup(object colorInstance)
        {
            return colorInstance as PacketDotNet.IcmpV4Packet;
        }
    }

    internal sealed class XmlFileManagerSymbolDictionary
    {
        internal static nuint PublishGroup(System.Reflection.MethodInfo[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }

    internal sealed class XmlFileProviderSymbolDictionary
    {
        /// <summary>
        /// Clears the nullable Guid so that HasValue becomes false and reading Value would throw
        /// InvalidOperationException.
        /// </summary>
        internal static void PublishGroup(ref System.Nullable<System.Guid> colorInstance)
        {
            colorInstance = new System.Nullable<System.Guid>();
        }
    }

    internal sealed class XmlFileScopeSymbolDictionary
    {
        internal static System.Windows.Controls.ToolTip PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.ToolTip;
        }
    }

    internal sealed class XmlFileSettings
    {
        /// <summary>
        /// Allocates a ushort array of the given length with every element zero; each element can
        /// hold 0 through 65535.
        /// </summary>
        internal static ushort[] PublishGroup(int colorInstance)
        {
            return new ushort[colorInstance];
        }
    }

}
