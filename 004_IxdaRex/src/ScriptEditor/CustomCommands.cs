/*
 * Defines static WPF routed commands for saving, opening, creating, running, stepping and
 * searching. Each command's text and name come from MemoryConverter.PublishGroup, and its owner
 * type is resolved from a runtime type handle. The commands hold no handlers; a key gesture fires
 * a command only where a CommandBinding for that same instance sits on the focused element's
 * route.
 */
using System;
using System.Windows.Input;
using IxdaRex;


namespace ScriptEditor
{
    public static class CustomCommands
    {
        /// <summary>
        /// The same PublishGroup result is passed as both text and name, so the label and
        /// identifier are always identical.
        /// </summary>
        public readonly static RoutedUICommand Save
            = new RoutedUICommand(MemoryConverter.PublishGroup(41731), MemoryConverter.PublishGroup(41731), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });
        /// <summary>
        /// Open and NewFile register no gestures, so no key raises them.
        /// </summary>
        public readonly static RoutedUICommand Open
            = new RoutedUICommand(MemoryConverter.PublishGroup(41740), MemoryConverter.PublishGroup(41740), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()));
        public readonly static RoutedUICommand NewFile
            = new RoutedUICommand(MemoryConverter.PublishGroup(41749), MemoryConverter.PublishGroup(41749), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()));
        /// <summary>
        /// F5, F10 and F3 carry no modifier, so a KeyGesture matches them only while no modifier
        /// key is held.
        /// </summary>
        public readonly static RoutedUICommand Run
            = new RoutedUICommand(MemoryConverter.PublishGroup(16399), MemoryConverter.PublishGroup(16399), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()), new InputGestureCollection() { new KeyGesture(Key.F5) });


        public readonly static RoutedUICommand StepOver
            = new RoutedUICommand(MemoryConverter.PublishGroup(41764), MemoryConverter.PublishGroup(41764), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()), new InputGestureCollection() { new KeyGesture(Key.F10) });
        public readonly static RoutedUICommand Search
            = new RoutedUICommand(MemoryConverter.PublishGroup(41783), MemoryConverter.PublishGroup(41783), Type.GetTypeFromHandle(AssistantHelperSymbolDictionary.PublishGroup()), new InputGestureCollection() { new KeyGesture(Key.F3) });
    }
}
