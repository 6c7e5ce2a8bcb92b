/*
 * Helpers for inspecting exceptions. They sort service failures from other errors, turn an
 * exception chain into a flat sequence, and skip wrapper exceptions to find the real cause. They
 * also collect simple public properties and string-keyed Data entries for each exception in that
 * flat sequence. Flatten feeds Unwrap, CollectProperties and CollectData. GetExtendedStack builds
 * one '#'-separated line per stack frame and caches the result in Data under "xstack", which
 * ReadData leaves out.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;

using Remoting;

namespace CoreLib
{
    public static class AddinOptions
    {
        private const string STACK_WITH_FRAME_INFO = "STACK_WITH_FRAME_INFO";

        /// <summary>
        /// Exact runtime types that Unwrap skips over. Subclasses are not skipped.
        /// </summary>
        private static readonly Type[] wrapperTypes = { typeof(AggregateException), typeof(TargetInvocationException) };
        /// <summary>
        /// Non-primitive property types that ReadProperties will convert to strings. Enums and
        /// nullable types match neither test, so they are left out.
        /// </summary>
        private static Type[] simpleTypes = new[] {
            typeof(string),
            typeof(decimal),
            typeof(DateTime),
            typeof(DateTimeOffset),
            typeof(TimeSpan),
            typeof(Guid),
            typeof(Uri),
        };

        /// <summary>
        /// Timeouts, cancellations (including subclasses) and remote calls caused by
        /// ServiceNotFoundException count as service failures. The '?? false' handles every
        /// exception that is not a RemoteCallException.
        /// </summary>
        public static bool IsServiceFailure(Exception instance)
        {
            return instance is TimeoutException
                || instance is OperationCanceledException
                || ((instance as RemoteCallException)?.IsCausedBy<ServiceNotFoundException>() ?? false);
        }

        /// <summary>
        /// Walks the InnerException chain in order. An AggregateException with more than one child
        /// yields itself, then flattens each child recursively, then stops, because its
        /// InnerException is only the first child. For example, Aggregate{A, B(inner C)} yields
        /// Aggregate, A, B, C. An aggregate with one child is treated as a normal link in the
        /// chain.
        /// </summary>
        public static IEnumerable<Exception> Flatten(this Exception instance)
        {
            for (var current = instance; current != null; current = current.InnerException)
            {
                if (current is AggregateException aggregate && aggregate.InnerExceptions.Count > 1)
                {
                    yield return current;

                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        foreach (var foo in inner.Flatten())
                        {
                            yield return foo;
                        }
                    }

                    yield break;
                }

                yield return current;
            }
        }

        /// <summary>
        /// Returns the first flattened exception that is not a wrapper, or the instance itself if
        /// all of them are wrappers. For example, TargetInvocationException →
        /// InvalidOperationException gives the InvalidOperationException.
        /// </summary>
        public static Exception Unwrap(this Exception instance)
            => instance.Flatten().FirstOrDefault(i => !wrapperTypes.Any(t => t == i.GetType())) ?? instance;

        public static List<Dictionary<string, string>> CollectProperties(this Exception instance)
        {
            // Properties declared on Exception itself are collected once so they can be excluded.
            // Only subclass-specific properties get reported.
            var baseProperties = typeof(Exception).GetTypeInfo().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Returns one dictionary per flattened exception, in Flatten order.
            return instance.Flatten().Select(i => ReadProperties(i, baseProperties)).ToList();
        }

        public static List<Dictionary<string, string>> CollectData(this Exception instance)
            => instance.Flatten().Select(ReadData).ToList();

        private static Dictionary<string, string> ReadProperties(Exception instance, PropertyInfo[] baseProperties)
        {
            var properties = instance.GetType().GetTypeInfo().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead)
                .Where(p => !baseProperties.Any(b => b.Name == p.Name))
                .Where(p => p.PropertyType.GetTypeInfo().IsPrimitive || simpleTypes.Contains(p.PropertyType));

            var result = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                // A getter that throws, such as an indexer with no arguments, is skipped so the
                // other properties are still read. Null values are left out.
                try
                {
                    var value = property.GetValue(instance);
                    if (value != null)
                        result[property.Name] = value.ToString();
                }
                catch (Exception) { }
            }
            return result;
        }

        private static Dictionary<string, string> ReadData(Exception instance)
        {
            var result = new Dictionary<string, string>();
            foreach (var key in instance.Data.Keys)
            {
                try
                {
                    var name = key.ToString();
                    // Only string keys are kept. The "xstack" cache key is skipped so the stack
                    // array does not appear in the data.
                    if (name != "xstack" && key.GetType() == typeof(string))
                    {
                        var value = instance.Data[key];
                        if (value != null)
                            result[name] = value.ToString();
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// Describes each frame on its own line. If there are no frames, or reading them fails, the
        /// result is the single line "NO_FRAMES".
        /// </summary>
        private static string[] FormatFrames(this StackTrace instance)
        {
            var lines = new List<string>();
            try
            {
                var frames = instance.GetFrames();
                if (frames != null)
                {
                    foreach (var frame in frames)
                        lines.Add(frame.Describe());
                }
            }
            catch { }

            if (!lines.Any())
                return new[] { "NO_FRAMES" };

            return lines.ToArray();
        }

        // Extract as much info as possible from a stack frame
        // failures happen too frequently, and diagnostics is not so important
        public static string Describe(this StackFrame instance)
        {
            try
            {
                var method = instance.GetMethod();
                // Thirteen fields joined by '#': method, module path, reflected type, declaring
                // type, return type, name, generic arguments, parameter types, file, line, IL
                // offset, native offset and metadata token. A field that fails does not fail the
                // whole line.
                return string.Join(
                    "#",
                    EvaluateAll(
                        () => method?.ToString(),
                        () => method?.Module.FullyQualifiedName,
                        () => method?.ReflectedType?.FullName,
                        () => method?.DeclaringType?.FullName,
                        () => method is MethodInfo info ? info.ReturnType?.FullName : typeof(void).FullName,
                        () => method?.Name,
                        () => string.Join(",", method?.GetGenericArgumentsSafe()?.Select(t => t.FullName) ?? new string[0]),
                        () => string.Join(",", method?.GetParameters()?.Select(p => p.ParameterType.FullName) ?? new string[0]),
                        () => instance.GetFileName(),
                        () => instance.GetFileLineNumber().ToString(CultureInfo.InvariantCulture),
                        () => instance.GetILOffset().ToString(CultureInfo.InvariantCulture),
                        () => instance.GetNativeOffset().ToString(CultureInfo.InvariantCulture),
                        () => method?.MetadataToken.ToString(CultureInfo.InvariantCulture)));
            }
            catch (Exception ex)
            {
                // This is reached only if GetMethod or the join itself throws.
                return "FAILED:" + ex.Message;
            }
        }

        // where: generic method contains generic arguments and maybe it is not their holder
        private static Type[] GetGenericArgumentsSafe(this MethodBase instance)
        {
            // Non-generic methods return an empty array without calling GetGenericArguments.
            if (instance == null || !instance.IsGenericMethod)
            {
                return new Type[0];
            }
            try
            {
                return instance.GetGenericArguments();
            }
            catch
            {
                return new Type[0];
            }
        }

        /// <summary>
        /// Runs each delegate lazily and swallows any exception it throws. Null or whitespace
        /// results become "NULL", and '|' is replaced with a space.
        /// </summary>
        private static IEnumerable<string> EvaluateAll(params Func<string>[] instance)
        {
            foreach (var worker in instance)
            {
                string res = null;

                try { res = worker(); }
                catch { }

                yield return string.IsNullOrWhiteSpace(res) ? "NULL" : res.Replace('|', ' ');
            }
        }

        /// <summary>
        /// If StackTrace has a private "captured_traces" array, it is read through reflection. If
        /// the field is missing, null or empty, the trace itself is used. The frames of all traces
        /// are concatenated in order.
        /// </summary>
        public static string[] GetStackLines(StackTrace instance)
        {
            StackTrace[] frames = null;
            try
            {
                frames = (StackTrace[]) typeof(StackTrace)
                    .GetField("captured_traces", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.GetValue(instance);
            }
            catch { }

            if (frames == null || frames.Length == 0)
                frames = new[] { instance };

            return frames
                .SelectMany(i => i.FormatFrames())
                .ToArray();
        }

        public static string[] GetExtendedStack(this Exception instance)
        {
            // Later calls return the array cached by the first call.
            if (instance.Data.Contains("xstack"))
                return (string[])instance.Data["xstack"];

            // Passing true asks for file and line information.
            var trace = GetStackLines(new StackTrace(instance, true));
            instance.Data["xstack"] = trace;
            return trace;
        }
    }
}
