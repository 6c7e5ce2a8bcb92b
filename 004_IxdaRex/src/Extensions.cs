using System;
using System.Linq;
using System.Net;
using System.Windows.Controls;

namespace IxdaRex
{
    /// <summary>
    /// Small extensions the program calls on framework types.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// The exception itself or the first of its inner exceptions, through aggregates too, that
        /// is a <typeparamref name="T"/>; null when none is.
        /// </summary>
        public static T FindException<T>(this Exception exception) where T : Exception
        {
            if (exception == null || exception is T)
                return (T)exception;
            if (exception is AggregateException aggregate)
                return aggregate.InnerExceptions.Select(FindException<T>).FirstOrDefault(found => found != null);
            return FindException<T>(exception.InnerException);
        }

        /// <summary>
        /// Sets the query to the public properties of the values, each name=value, escaped.
        /// </summary>
        public static void SetQuery(this UriBuilder builder, object values)
        {
            builder.Query = string.Join("&", values.GetType().GetProperties()
                .Select(property => WebUtility.UrlEncode(property.Name) + "=" + WebUtility.UrlEncode(Convert.ToString(property.GetValue(values)))));
        }

        /// <summary>
        /// A grid column's header, which the program always makes a GridViewColumnHeader.
        /// </summary>
        public static GridViewColumnHeader asGridViewColumnHeader(this object header)
        {
            return (GridViewColumnHeader)header;
        }

        /// <summary>
        /// True when the collector traces through a sentinel.
        /// </summary>
        public static bool IsUsingSentinel(this Seldevel.Controller.ICollector collector)
        {
            return !string.IsNullOrEmpty(collector?.SentinelID);
        }
    }
}
