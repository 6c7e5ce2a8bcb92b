/*
 * Casts an object to an Action<SelectControlHtmlElement> delegate; null yields null and
 * incompatible objects throw InvalidCastException.
 */
using System;
using System.ComponentModel.Design;
using Seldevel.ScriptedDOMPage;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ViewResolver
    {
        internal static Action<SelectControlHtmlElement> PublishGroup(object colorInstance)
        {
            return (Action<SelectControlHtmlElement>)colorInstance;
        }
    }
}
