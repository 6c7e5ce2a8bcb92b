/*
 * Casts an object to an Action<CheckableControlHtmlElement> delegate; null passes through, and an
 * object of an incompatible type throws InvalidCastException.
 */
using MagHubShared.Messaging.Messages.MagnetoMessages;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using Seldevel.Model;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class VectorSet
    {
        internal static Action<CheckableControlHtmlElement> PublishGroup(object colorInstance)
        {
            return (Action<CheckableControlHtmlElement>)colorInstance;
        }
    }
}
