/*
 * Views an object as an AngleSharp HTML button element, or null otherwise.
 */
using System;

namespace CoreLib
{
  sealed class BuilderFactory
  {
    internal static AngleSharp.Html.Dom.IHtmlButtonElement PublishGroup(Object colorInstance) => colorInstance as AngleSharp.Html.Dom.IHtmlButtonElement;
  }
}
