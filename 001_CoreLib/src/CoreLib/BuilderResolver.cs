/*
 * Views an object as an AngleSharp HTML element, giving null for anything that does not implement
 * IHtmlElement.
 */
using System;
using AngleSharp.Attributes;
using AngleSharp.Html.Dom;

namespace CoreLib
{
  sealed class BuilderResolver
  {
    internal static AngleSharp.Html.Dom.IHtmlElement PublishGroup(Object colorInstance) => colorInstance as AngleSharp.Html.Dom.IHtmlElement;
  }
}
