/*
 * Casts an object to a delegate taking a ControlHtmlElement and a ControlElementSize; null passes
 * through.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class AspectAttribute
  {
    internal static Action<ControlHtmlElement, ControlElementSize> PublishGroup(Object colorInstance) => (Action<ControlHtmlElement, ControlElementSize>)colorInstance;
  }
}
