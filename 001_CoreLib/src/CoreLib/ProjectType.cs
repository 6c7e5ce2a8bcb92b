/*
 * Casts an object to an Action<ProcessEditor> delegate; null yields null, and an object of an
 * incompatible type throws InvalidCastException.
 */
using AngleSharp;
using AngleSharp.Dom;


using System;
using System.Net.Http;
using System.Runtime.CompilerServices;


using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ProjectType
    {
        internal static Action<ProcessEditor> PublishGroup(object colorInstance)
        {
            return (Action<ProcessEditor>)colorInstance;
        }
    }
}
