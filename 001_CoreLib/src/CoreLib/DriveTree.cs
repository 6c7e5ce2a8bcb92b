/*
 * Views an object as an AngleSharp text-area element, or null otherwise.
 */
using System;
using AngleSharp.Html.Dom;

namespace CoreLib
{
  sealed class DriveTree
  {
    internal static IHtmlTextAreaElement PublishGroup(Object colorInstance) => colorInstance as IHtmlTextAreaElement;
  }
}
