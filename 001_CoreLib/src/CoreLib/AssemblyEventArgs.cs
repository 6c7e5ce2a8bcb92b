/*
 * Converts an object to DockingPaneType with an explicit cast, which throws when the object is
 * another type.
 */
using System;
using System.Xml.Serialization;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class AssemblyEventArgs
  {
    internal static DockingPaneType PublishGroup(Object colorInstance) { return (DockingPaneType)colorInstance; }
  }
}
