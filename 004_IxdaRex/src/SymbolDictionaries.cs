namespace IxdaRex
{
    using System;
    using System.Collections.Generic;

    using IxdaRex.WPF;

    /// <summary>
    /// Name of the target grid column that a licensed program leaves out; the text is its own name.
    /// </summary>
    internal static class TargetColumnCollection
    {
        internal const string TargetColumnDefinition = nameof(TargetColumnDefinition);
    }

    /// <summary>
    /// A message from readable text keys, each shown as its own name, and a value, one per line.
    /// </summary>
    internal static class BitmapEditor
    {
        internal static string PublishGroup(string textKey, string outcomeKey, string titleKey, string value)
        {
            return string.Join(Environment.NewLine, textKey, outcomeKey, titleKey, value);
        }
    }

    /// <summary>
    /// Finds elements in the visual tree.
    /// </summary>
    internal static class ContextLoader
    {
        /// <summary>
        /// The first descendant of the element, depth first, that is a <typeparamref name="T"/>; null when none is.
        /// </summary>
        internal static T GetChildOfType<T>(System.Windows.DependencyObject element) where T : System.Windows.DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? GetChildOfType<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    internal sealed class AssistantHelperSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(ScriptEditor.CustomCommands).TypeHandle;
        }
    }

    internal sealed class AddinManagerSymbolDictionary
    {
        /// <summary>
        /// The grid's loading row, else null.
        /// </summary>
        internal static ReferenceToken PublishGroup(object colorInstance)
        {
            return colorInstance as ReferenceToken;
        }
    }

    internal sealed class ActionEditorSymbolDictionary
    {
        internal static System.Windows.Controls.MenuItem PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.MenuItem;
        }
    }

    internal sealed class ActionServiceSymbolDictionary
    {
        internal static AngleSharp.Html.Dom.IHtmlInputElement PublishGroup(object colorInstance)
        {
            return (AngleSharp.Html.Dom.IHtmlInputElement)colorInstance;
        }
    }

    internal sealed class AssemblyDictionarySymbolDictionary
    {
        internal static CoreLib.MenuSite PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.MenuSite;
        }
    }

    internal sealed class AspectInvokerSymbolDictionary
    {
        internal static ToolbarInfo PublishGroup(object colorInstance)
        {
            return colorInstance as ToolbarInfo;
        }
    }

    internal sealed class BitmapOptionsSymbolDictionary
    {
        internal static FormDictionary PublishGroup(object colorInstance)
        {
            return colorInstance as FormDictionary;
        }
    }

    internal sealed class AssistantDesigner
    {
        internal static string PublishGroup(string colorInstance, object nextAddress) => colorInstance + nextAddress;
    }

    internal sealed class ClientFactory
    {
        internal static int PublishGroup(string[] colorInstance) => colorInstance.Length;
    }

    internal sealed class AddinLayout
    {
        internal static char[] PublishGroup(int colorInstance) => new char[colorInstance];
    }

    internal sealed class ToolboxListSymbolDictionary
    {
        internal static MenuItemManager colorInstance;
    }

    internal sealed class PaneInvokerSymbolDictionary
    {
        internal static CoreLib.ComponentOptions colorInstance;
    }

    internal sealed class TextFileConverterSymbolDictionary
    {
        internal static CoreLib.PluginInvoker colorInstance;
    }

    internal sealed class IconScopeSymbolDictionary
    {
        internal static AlertsPanel colorInstance;
    }

    internal sealed class GroupSetSymbolDictionary
    {
        internal static Exception colorInstance;
    }

    internal sealed class WindowTable
    {
        internal static DialogStack colorInstance;
    }

    internal sealed class ToolboxDesignerSymbolDictionary
    {
        internal static CoreLib.ColumnDef colorInstance;
    }

    internal sealed class ToolbarTableSymbolDictionary
    {
        internal static object colorInstance;
    }

    internal sealed class TemplateTreeSymbolDictionary
    {
        internal static System.Windows.Media.Imaging.BitmapPalette colorInstance;
    }

    internal sealed class StubSymbolDictionary
    {
        internal static IEnumerable<Seldevel.Settings.IBaseConfiguration> colorInstance;
    }

    internal sealed class StreamOptions
    {
        internal static object colorInstance;
    }

    internal sealed class SolutionManagerSymbolDictionary
    {
        internal static Topshelf.HostControl colorInstance;
    }

    internal sealed class PackageSetSymbolDictionary
    {
        internal static System.Windows.Media.ImageSource colorInstance;
    }

    internal sealed class MenuScopeSymbolDictionary
    {
        internal static GroupContext colorInstance;
    }

    internal sealed class LineEventArgsSymbolDictionary
    {
        internal static Seldevel.Common.CloudConnectAgentConfig colorInstance;
    }

    internal sealed class GroupDesignerSymbolDictionary
    {
        internal static CoreLib.BuilderService colorInstance;
    }

    internal sealed class FormQueueSymbolDictionary
    {
        internal static PaneSettings colorInstance;
    }

    internal sealed class FormFactory
    {
        internal static CoreLib.DomainInvoker colorInstance;
    }

    internal sealed class EditorInfoSymbolDictionary
    {
        internal static List<Tuple<Seldevel.Alerts.Alert, WPF.LegacyMigrations.LegacyAlertSettings.Alert>> colorInstance;
    }

    /// <summary>
    /// Types of the program that only type-handle helpers name; they hold nothing.
    /// </summary>
    internal static class StoreEventArgs
    {
    }

    internal static class ResourceTable
    {
    }

    internal static class PathAttribute
    {
    }

    internal static class ContextCollection
    {
    }
}
