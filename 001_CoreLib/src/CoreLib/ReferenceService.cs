/*
 * Casts an object to an Action<string> delegate; null returns null, and an object of an
 * incompatible type throws InvalidCastException.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Wiry.Base32;

namespace CoreLib
{
    internal sealed class ReferenceService
    {
        internal static Action<string> PublishGroup(object colorInstance)
        {
            return (Action<string>)colorInstance;
        }
    }
}
