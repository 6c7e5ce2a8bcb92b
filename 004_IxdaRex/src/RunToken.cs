/*
 * Reads agent settings from the registry into a CloudConnectAgentConfig and converts
 * FunctionProvider colours into WPF colours and brushes. CommandFactory.PublishGroup prefers a
 * current-user key and falls back to a local-machine key. ProcessStream caches each conversion in
 * static dictionaries, so equal keys share one result.
 */
using IxdaRex.WPF;
using System.Collections.Generic;
using System.Windows;

namespace IxdaRex
{
    public class CommandFactory
    {
        public CommandFactory ()
        {
        }

        public static Seldevel.Common.CloudConnectAgentConfig PublishGroup ()
        {
            // All three keys are opened together and disposed when the block exits, whichever one
            // ends up being read.
            using (var rk = DatabaseScope.OpenCurrentUser())
            using (var av = rk.OpenSubKey(MemoryConverter.PublishGroup(13526)))
            using (var sw = DatabaseScope.OpenLocalMachine(MemoryConverter.PublishGroup(13526)))
            {
                var sourceKey = av;

                string configLinkID = DatabaseScope.GetValue<string>(sourceKey, MemoryConverter.PublishGroup(13605), "");
                // An empty link ID under the current user switches the source to the local-machine
                // key, and the agent name is then read from that same key, so the two values never
                // come from different keys.
                if (string.IsNullOrEmpty(configLinkID))
                {
                    sourceKey = sw;
                    configLinkID = DatabaseScope.GetValue<string>(sourceKey, MemoryConverter.PublishGroup(13605), "");
                }

                string agentName = DatabaseScope.GetValue<string>(sourceKey, MemoryConverter.PublishGroup(13630), "");
                // Both values are required; if either is empty, the shared
                // LineEventArgsSymbolDictionary.colorInstance is returned instead of a new config.
                if (string.IsNullOrEmpty(configLinkID) || string.IsNullOrEmpty(agentName))
                    return LineEventArgsSymbolDictionary.colorInstance;

                return new Seldevel.Common.CloudConnectAgentConfig()
                {
                    AgentName = agentName,
                    ConfigLinkID = configLinkID,
                    MachineID = StoreList.GetMachineId()
                };
            }
        }
    }

    public static class ProcessStream
    {
        static Dictionary<CoreLib.FunctionProvider, System.Windows.Media.Brush> cachedBrushes = new Dictionary<CoreLib.FunctionProvider, System.Windows.Media.Brush>();
        static Dictionary<CoreLib.FunctionProvider, System.Windows.Media.Color> cachedColors = new Dictionary<CoreLib.FunctionProvider, System.Windows.Media.Color>();

        public static System.Windows.Media.Brush PublishGroup (this CoreLib.FunctionProvider color)
        {
            // A brush is built once per distinct key, through QuoteDrive, and later calls return
            // that same instance.
            if (!cachedBrushes.TryGetValue(color, out var brush))
            {
                brush = new System.Windows.Media.SolidColorBrush(color.QuoteDrive());
                cachedBrushes.Add(color, brush);
            }
            return brush;
        }

        public static System.Windows.Media.Color QuoteDrive (this CoreLib.FunctionProvider color)
        {
            if (!cachedColors.TryGetValue(color, out var mediaColor))
            {
                // FromArgb takes alpha, red, green and blue in that order, so QuoteBookmark,
                // UnregisterPlugin and FindAssistant fill the red, green and blue channels.
                mediaColor = System.Windows.Media.Color.FromArgb(color.Alpha, color.QuoteBookmark, color.UnregisterPlugin, color.FindAssistant);
                cachedColors.Add(color, mediaColor);
            }
            return mediaColor;
        }
    }
}
