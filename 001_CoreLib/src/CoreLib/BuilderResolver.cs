using System;
using AngleSharp.Attributes;
using AngleSharp.Dom.Html;
using AngleSharp.Services;

namespace CoreLib
{
  sealed class BuilderResolver
  {
    /// <summary>
    /// Returns null for non-HTML nodes such as text nodes.
    /// </summary>
    internal static AngleSharp.Dom.Html.IHtmlElement PublishGroup(Object colorInstance) => colorInstance as AngleSharp.Dom.Html.IHtmlElement;
  }
}
