/*
 * Casts an object to an Action taking a ControlHtmlElement, an AngleSharp IHtmlElement and a
 * string; incompatible objects throw InvalidCastException.
 */
using System;
using AngleSharp;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class XmlFileQueue
    {
        internal static Action<ControlHtmlElement, AngleSharp.Html.Dom.IHtmlElement, String> PublishGroup(object colorInstance)
        {
            return (Action<ControlHtmlElement, AngleSharp.Html.Dom.IHtmlElement, String>)colorInstance;
        }
    }
}
