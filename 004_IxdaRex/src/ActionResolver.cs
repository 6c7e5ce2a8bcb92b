/*
 * Declares the holder classes, enums, delegates, a value struct, the ActionResolver
 * connection-source contract and DialogLoader's native bindings to the Windows IP helper library.
 * Each holder class exposes one internal static field named colorInstance. These fields start at
 * their type's default and keep whatever other code stores in them for the life of the process,
 * shared by every reader in the assembly. The two native calls are the only code here that does
 * work. They fill a caller-provided byte buffer with the extended TCP or UDP table and report its
 * size.
 */
namespace IxdaRex
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using IxdaRex.WPF;

    /// <summary>
    /// Holder for one process-wide ExceptionBundle slot. There is no constructor logic, so the
    /// field reads as its type's default until some code assigns it.
    /// </summary>
    internal sealed class ActionDesignerSymbolDictionary
    {
        internal static Seldevel.ExceptionManagement.ExceptionBundle colorInstance;
    }

    /// <summary>
    /// A disposable source of IProcessConnection entries controlled by Start and Stop. Enumerating
    /// Connections does not report later changes, so consumers should also handle
    /// ConnectionsChanged.
    /// </summary>
    public interface ActionResolver : IDisposable
    {
        IEnumerable<IProcessConnection> Connections { get; }

        /// <summary>
        /// Raised through the program's own CollectionChangedHandler&lt;IProcessConnection&gt;
        /// delegate rather than INotifyCollectionChanged, so subscribers attach to this event
        /// directly.
        /// </summary>
        event CollectionChangedHandler<IProcessConnection> ConnectionsChanged;

        /// <summary>
        /// Tells callers whether the source is currently between a Start call and a Stop call.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Start and Stop take no arguments and return nothing, so a failure can surface only as an
        /// exception or through IsRunning.
        /// </summary>
        void Start();

        void Stop();
    }

    internal sealed class ActionSerializerSymbolDictionary
    {
        internal static MethodContext colorInstance;
    }

    internal sealed class ActionTypeSymbolDictionary
    {
        /// <summary>
        /// As a static List&lt;Exception&gt;, this is null until assigned. Once set, every reader
        /// shares the same list instance, and List&lt;T&gt; does not synchronize concurrent
        /// changes.
        /// </summary>
        internal static List<Exception> colorInstance;
    }

    internal sealed class ActivatorSymbolDictionary
    {
        internal static SummaryWindow colorInstance;
    }

    internal sealed class ActivatorTree
    {
        internal static IntPtr[] colorInstance;
    }

    internal sealed class ActivityInvokerSymbolDictionary
    {
        internal static System.Windows.UIElement colorInstance;
    }

    internal sealed class ActivityLoaderSymbolDictionary
    {
        internal static System.Windows.RoutedEventArgs colorInstance;
    }

    internal sealed class AddinEditorSymbolDictionary
    {
        internal static WpfScreenshot colorInstance;
    }

    internal sealed class AddinTokenSymbolDictionary
    {
        internal static Microsoft.AspNetCore.Hosting.IWebHost colorInstance;
    }

    internal sealed class AspectEventArgsSymbolDictionary
    {
        internal static System.Threading.Tasks.TaskCompletionSource<DialogStack.ProcessAttribute> colorInstance;
    }

    internal sealed class AspectLoaderSymbolDictionary
    {
        internal static CoreLib.PackageSet colorInstance;
    }

    internal sealed class AspectSerializerSymbolDictionary
    {
        internal static PackageSerializer colorInstance;
    }

    internal sealed class AssemblyQueue
    {
        internal static TemplateList colorInstance;
    }

    internal sealed class AssemblySymbolDictionary
    {
        internal static System.Windows.Controls.GridViewColumn colorInstance;
    }

    /// <summary>
    /// The first member is zero and the rest take explicit values: 11001 through 11018, then 11040
    /// through 11045, then 11050. Casting any integer to this enum succeeds, so a number that falls
    /// in a gap yields an unnamed value rather than an error.
    /// </summary>
    public enum AssistantProvider
    {
        colorInstance = 0,
        nextAddress = 11001,
        rootNode = 11002,
        nameAvailable = 11003,
        queryHandle = 11004,
        versionHeader = 11005,
        lastNode = 11006,
        previousFont = 11007,
        namesCount = 11008,
        userDataCollection = 11009,
        keywordsDisposed = 11010,
        previousQuery = 11011,
        dataID = 11012,
        lockDisposed = 11013,
        handlerInstance = 11014,
        timerLength = 11015,
        lockToken = 11016,
        urlAvailable = 11017,
        lastGenerator = 11018,
        previousCaption = 11040,
        valuesHeader = 11041,
        wrapperPosition = 11042,
        managerAvailable = 11043,
        optionsCollection = 11044,
        fontEnabled = 11045,
        managerID = 11050,
    }

    /// <summary>
    /// Three members with values 0, 1 and 2. They share names with the first three members of
    /// AssistantProvider, but the two enums are distinct types with no implicit conversion between
    /// them.
    /// </summary>
    public enum AssistantTable
    {
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
    }

    public delegate bool BitmapDesigner(System.Windows.Controls.ContextMenu menu);

    internal sealed class BitmapLayoutSymbolDictionary
    {
        internal static CoreLib.CommandDictionary colorInstance;
    }

    internal sealed class BookmarkScopeSymbolDictionary
    {
        internal static System.Windows.Media.Animation.AnimationClock colorInstance;
    }

    internal sealed class BookmarkService
    {
        internal static Microsoft.Win32.RegistryKey colorInstance;
    }

    internal sealed class BuilderTableSymbolDictionary
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the thread of the Dispatcher it was created with, so a
        /// timer stored here fires on that thread no matter which code reads the field.
        /// </summary>
        internal static DispatcherTimer colorInstance;
    }

    internal sealed class ClientProviderSymbolDictionary
    {
        internal static System.Reflection.FieldInfo colorInstance;
    }

    internal sealed class ClientQueue
    {
        internal static System.Dynamic.ExpandoObject colorInstance;
    }

    /// <summary>
    /// The list has only a getter, so callers cannot replace it but can still add, remove or
    /// reorder items through IList.
    /// </summary>
    public interface ClientSet
    {
        IList<MenuItemSet> PublishGroup { get; }
    }

    internal sealed class CommandInfoSymbolDictionary
    {
        internal static List<string> colorInstance;
    }

    internal sealed class ComponentTableSymbolDictionary
    {
        internal static List<System.Windows.GridLength> colorInstance;
    }

    internal sealed class ConditionConverter
    {
        internal static System.Globalization.CultureInfo colorInstance;
    }

    internal sealed class ConfigScope
    {
        internal static Remoting.IServerTransport colorInstance;
    }

    internal sealed class ConfigServiceSymbolDictionary
    {
        internal static Task<bool> colorInstance;
    }

    /// <summary>
    /// Explicit values 0 to 3 keep each member's number fixed if the enum is stored or exchanged as
    /// an integer.
    /// </summary>
    public enum ConnectionContext
    {
        Supported = 0,
        Informational = 1,
        SupportedWithDefault = 2,
        NotSupported = 3,
    }

    internal sealed class ConnectionDesignerSymbolDictionary
    {
        internal static System.Windows.Controls.Separator colorInstance;
    }

    internal sealed class ConnectionInvokerSymbolDictionary
    {
        internal static CoreLib.BitmapProvider colorInstance;
    }

    internal sealed class ConnectionSettings
    {
        internal static AlertScriptedPage colorInstance;
    }

    /// <summary>
    /// A mutable value type with two public Int32 fields. Assigning or passing it copies both
    /// fields, so changing a copy leaves the original untouched.
    /// </summary>
    public struct ConnectionStack
    {
        public Int32 colorInstance;
        public Int32 nextAddress;
    }

    internal sealed class ContextStackSymbolDictionary
    {
        internal static ScreenService.IScreenResponse colorInstance;
    }

    internal enum ControlAttribute
    {
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
        nameAvailable = 3,
    }

    internal sealed class ControlOptions
    {
        internal static string colorInstance;
    }

    internal sealed class ControlQueueSymbolDictionary
    {
        internal static CoreLib.GroupDesigner colorInstance;
    }

    internal sealed class ControlSetSymbolDictionary
    {
        internal static NGraphics.IImageCanvas colorInstance;
    }

    internal sealed class DeploymentConverterSymbolDictionary
    {
        internal static System.Windows.DependencyObject colorInstance;
    }

    internal sealed class DeviceCollectionSymbolDictionary
    {
        internal static System.Windows.Controls.ScrollViewer colorInstance;
    }

    internal sealed class DeviceInfoSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor colorInstance;
    }

    internal sealed class DialogDesignerSymbolDictionary
    {
        internal static IxdaRex.WPF.SessionManagement.SessionModel colorInstance;
    }

    internal sealed class DialogLayoutSymbolDictionary
    {
        internal static Seldevel.Persistence.ISquad colorInstance;
    }

    /// <summary>
    /// Holds native entry points into iphlpapi.dll together with the two enums passed to them as
    /// table-class arguments.
    /// </summary>
    public static class DialogLoader
    {
        /// <summary>
        /// Binds GetExtendedTcpTable under the name PublishGroup. The arguments are, in order, the
        /// output buffer, the size (returned through out), the sort flag, the address family, the
        /// table class and a reserved value. It returns a Win32 error code, zero on success.
        /// SetLastError lets callers read the thread's error with Marshal.GetLastWin32Error right
        /// after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "GetExtendedTcpTable", SetLastError = true)]
        public static extern int PublishGroup(byte[] colorInstance, out int nextAddress, bool rootNode, int nameAvailable, VectorTable queryHandle, int versionHeader);

        /// <summary>
        /// Same shape for GetExtendedUdpTable under the name QuoteDrive, but it takes DialogTable
        /// as its table class instead of VectorTable.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "GetExtendedUdpTable", SetLastError = true)]
        public static extern int QuoteDrive(byte[] colorInstance, out int nextAddress, bool rootNode, int nameAvailable, DialogTable queryHandle, int versionHeader);

        /// <summary>
        /// Table-class argument for QuoteDrive. Its three explicit values, 0, 1 and 2, reach the
        /// native call unchanged.
        /// </summary>
        public enum DialogTable
        {
            colorInstance = 0,
            nextAddress = 1,
            rootNode = 2,
        }

        /// <summary>
        /// Table-class argument for PublishGroup. Its nine explicit values, 0 through 8, reach the
        /// native call unchanged, so renumbering them changes which table the system fills in.
        /// </summary>
        public enum VectorTable
        {
            colorInstance = 0,
            nextAddress = 1,
            rootNode = 2,
            nameAvailable = 3,
            queryHandle = 4,
            versionHeader = 5,
            lastNode = 6,
            previousFont = 7,
            namesCount = 8,
        }
    }

    /// <summary>
    /// Callback carrying two 64-bit counts, totalRecieved and totalSize, so either count may exceed
    /// the Int32 range.
    /// </summary>
    public delegate void DialogResolver(long totalRecieved, long totalSize);

    internal sealed class DirectorySettingsSymbolDictionary
    {
        internal static System.Net.WebClient colorInstance;
    }

    internal sealed class DiskOptionsSymbolDictionary
    {
        internal static Jint.Engine colorInstance;
    }

    internal sealed class DockingPaneAttributeSymbolDictionary
    {
        internal static System.Collections.ObjectModel.ObservableCollection<BookmarkConverter> colorInstance;
    }

    internal sealed class DockingPaneEditorSymbolDictionary
    {
        internal static CoreLib.ComponentList colorInstance;
    }

    public delegate void DockingPaneEventArgs(Seldevel.Controller.ICollector collector, Seldevel.Model.IHost host, string newName);
}
