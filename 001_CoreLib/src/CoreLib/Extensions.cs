namespace CoreLib;

using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.IO.Compression;
using System.Linq;
using Seldevel.Common;
using System.Security.Cryptography;
#if ANDROID
#else
using NGraphics;
#endif
using System.Resources;
using JintDynParams = System.Tuple<System.Dynamic.DynamicMetaObjectBinder, System.Type, System.Type[], System.Func<System.Text.StringBuilder, string>>;
using Wiry.Base32;

/// <summary>
/// Short textual identifiers.
/// </summary>
public static class BuilderSerializer
{
    /// <summary>
    /// Encodes the GUID as z-base-32.
    /// </summary>
    public static string PublishGroup(this Guid guid)
    {
        return Base32Encoding.ZBase32.GetString(guid.ToByteArray());
    }

    /// <summary>
    /// Creates a new z-base-32 encoded identifier.
    /// </summary>
    public static string QuoteDrive()
    {
        return Guid.NewGuid().PublishGroup();
    }
}

/// <summary>
/// Query string and MIME type helpers.
/// </summary>
public static class OutlineContext
{
    #region Documentation

    /// <summary>
    /// Parses a string list into a NameValueCollection.
    /// </summary>
    /// <param name="query">Format name1=value1&amp;name2=value2.</param>
    #endregion
    public static NameValueCollection PublishGroup(string query)
    {
        NameValueCollection result = new NameValueCollection();
        string fullQuery = query;
        query = fullQuery.Split('?').Last();

        string[] pairs = query.Split('&');
        for (int index = 0; index < pairs.Length; index++)
        {
            string[] parts = pairs[index].Split('=');
            if (parts.Length > 1)
            {
                string name = WebUtility.UrlDecode(parts[0]);
                string value = WebUtility.UrlDecode(parts[1]);
                result.Add(name, value);
            }
        }
        return result;
    }

    #region Documentation

    /// <summary>
    /// Builds a query string from a NameValueCollection.
    /// </summary>
    #endregion
    public static string QuoteDrive(NameValueCollection collection)
    {
        var keys = collection.AllKeys;
        var pairs = keys.SelectMany(key => collection.GetValues(key), (key, value) => WebUtility.UrlEncode(key) + ViewTree.PublishGroup(5557) + WebUtility.UrlEncode(value));
        return string.Join(ViewTree.PublishGroup(76458), pairs);
    }

    #region Documentation

    /// <summary>
    /// Turns the extension in to a MIME type.
    /// </summary>
    #endregion
    public static string NavigateControl(string fileName)
    {
        fileName = fileName.Trim();
        string extension = fileName.Split('.').Last().Trim();

        if (extension == ViewTree.PublishGroup(76461))
            return ViewTree.PublishGroup(76526);
        if (extension == ViewTree.PublishGroup(76468) || extension == ViewTree.PublishGroup(76475))
            return ViewTree.PublishGroup(76545);
        if (extension == ViewTree.PublishGroup(76484))
            return ViewTree.PublishGroup(76566);
        if (extension == ViewTree.PublishGroup(76491))
            return ViewTree.PublishGroup(76591);
        if (extension == ViewTree.PublishGroup(76498))
            return ViewTree.PublishGroup(76610);
        if (extension == ViewTree.PublishGroup(76503))
            return ViewTree.PublishGroup(76659);
        if (extension == ViewTree.PublishGroup(76510) || extension == ViewTree.PublishGroup(76517))
            return ViewTree.PublishGroup(76676);

        throw new ArgumentException(ViewTree.PublishGroup(76695));
    }
}
