/*
 * Captures a snapshot of every managed thread in the current process and stores it on an exception
 * bundle. PublishGroup calls QuoteDrive, which attaches ClrMD to its own process and builds one
 * dictionary entry per thread. Each entry's key is a newline-joined block of thread properties and
 * its value is the formatted stack frames. The private helpers turn flag and value lambdas into
 * "name" or "name plus value" text, describe blocking objects and resolve each frame's IL offset.
 * Any failure while collecting the threads replaces the whole result with a single error entry.
 */
namespace IxdaRex {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Microsoft.Diagnostics.Runtime;
    using Seldevel.ExceptionManagement;

    /// <summary>
    /// Collects managed thread information for exception bundles.
    /// </summary>
    public static class ProjectStream {
        /// <summary>
        /// Obtain managed thread information.
        /// </summary>
        /// <param name="bundle">Exception bundle instance.</param>
        /// <returns>Finalized exception bundle instance.</returns>
        public static ExceptionBundle PublishGroup(this ExceptionBundle bundle) {
            // Any exception from attaching, reading the runtime or adding a duplicate key ends up
            // here, so the bundle always gets a dictionary rather than the call throwing.
            try {
                bundle.ThreadStackTraces = QuoteDrive();
            } catch (System.Exception exception) {
                // The fallback uses the fixed key "00000000" with the exception text as the only
                // "frame", so consumers still see one key/array pair.
                bundle.ThreadStackTraces = new Dictionary<string, string[]> {
                                                                            {
                                                                                "00000000", new string[] { exception.ToString() }
                                                                            }
                                                                        };
            }
            return bundle;
        }

        /// <summary>
        /// obtain the Thread stack trace.
        /// </summary>
        /// <returns>Thread stack trace information.</returns>
        public static Dictionary<string, string[]> QuoteDrive() {
            Dictionary<string, string[]> results = new Dictionary<string, string[]>();
            // Attaches to this same process with a 5000 ms timeout in passive mode; the using
            // block disposes the DataTarget before the dictionary is returned.
            using (DataTarget target = DataTarget.AttachToProcess(System.Diagnostics.Process.GetCurrentProcess().Id, 5000, AttachFlag.Passive)) {
                // Only the first CLR found in the process is inspected, and First throws if there
                // is none, which PublishGroup catches. Threads are sorted by managed ID so the
                // entries come out in a stable order.
                foreach (ClrThread thread in target.ClrVersions.First().CreateRuntime().Threads.OrderBy(item => item.ManagedThreadId)) {
                    // The managed ID line is first in the key and keeps the keys of different
                    // threads apart.
                    List<string> properties = new List<string> {
                                                                   string.Format("Managed Thread ID: {0}", thread.ManagedThreadId)
                                                               };
                    // Each lambda body is a plain member access, so GetFlagName can read the
                    // property name from it. Only flags that are true, and that did not throw when
                    // read, add a line, so a thread that is alive and in the background
                    // contributes just "IsAlive" and "IsBackground".
                    properties.AddRange(new Expression<System.Func<ClrThread, bool>>[] {
                                                                            t => t.IsAborted,
                                                                            t => t.IsAbortRequested,
                                                                            t => t.IsAlive,
                                                                            t => t.IsBackground,
                                                                            t => t.IsCoInitialized,
                                                                            t => t.IsDebuggerHelper,
                                                                            t => t.IsDebugSuspended,
                                                                            t => t.IsFinalizer,
                                                                            t => t.IsGC,
                                                                            t => t.IsGCSuspendPending,
                                                                            t => t.IsMTA,
                                                                            t => t.IsShutdownHelper,
                                                                            t => t.IsSTA,
                                                                            t => t.IsSuspendingEE,
                                                                            t => t.IsThreadpoolCompletionPort,
                                                                            t => t.IsThreadpoolGate,
                                                                            t => t.IsThreadpoolTimer,
                                                                            t => t.IsThreadpoolWait,
                                                                            t => t.IsThreadpoolWorker,
                                                                            t => t.IsUnstarted,
                                                                            t => t.IsUserSuspended
                                                                        }.Select(expression => ProjectStream.GetFlagName(thread, expression)).Where(text => !string.IsNullOrEmpty(text)));
                    // The cast to UInt32 boxes the value to object, and the expression tree wraps
                    // the member access in a Convert node, which GetValueText unwraps to get the
                    // name "LockCount".
                    properties.AddRange(new Expression<System.Func<ClrThread, object>>[] {
                        t => (UInt32) t.LockCount
                    }.Select(expression => ProjectStream.GetValueText(thread, expression)).Where(text => !string.IsNullOrEmpty(text)).ToArray());
                    // Failures while reading blocking objects are swallowed, so the thread is
                    // still listed without that line.
                    try {
                        // A null BlockingObjects makes the comparison false, and an empty list
                        // adds nothing.
                        if (thread.BlockingObjects?.Count > 0) {
                            properties.Add(string.Concat(MemoryConverter.PublishGroup(13341), string.Join(MemoryConverter.PublishGroup(4749), thread.BlockingObjects.Select(blockingObject => ProjectStream.FormatBlockingObject(blockingObject)))));
                        }
                    } catch {
                    }
                    string xmlContent = string.Join("\n", properties);
                    // Dictionary.Add throws on a repeated key, which aborts the whole capture.
                    results.Add(xmlContent, thread.StackTrace.Select(frame => ProjectStream.FormatFrame(frame)).ToArray());
                }
            }
            return results;
        }

        #region private

        /// <summary>
        /// Obtain the found property information.
        /// </summary>
        /// <param name="thread">Managed thread instance.</param>
        /// <param name="expression">Lambda expression.</param>
        /// <returns>Found property information.</returns>
        private static string GetFlagName(this ClrThread thread, Expression<System.Func<ClrThread, bool>> expression) {
            try {
                // The expression is compiled again on every call. A throwing getter or a body that
                // is not a MemberExpression yields null, which the caller filters out.
                return expression.Compile().Invoke(thread) ? ((MemberExpression) expression.Body).Member.Name : null;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Obtain the fetched property information.
        /// </summary>
        /// <param name="thread">Managed thread instance.</param>
        /// <param name="expression">Lambda expression.</param>
        /// <returns>Fetch property information.</returns>
        private static string GetValueText(this ClrThread thread, Expression<System.Func<ClrThread, object>> expression) {
            try {
                // A null result from the lambda leaves value null, and the entry is then dropped.
                string value = expression.Compile().Invoke(thread)?.ToString() ?? null;
                // Values that are empty, or equal to the text from PublishGroup(13362), are
                // skipped. Otherwise the result is the property name, then the PublishGroup(13365)
                // text, then the value. A Convert wrapper is unwrapped first, and a bare member
                // access is used as it is.
                return string.IsNullOrEmpty(value) || string.Equals(value, MemoryConverter.PublishGroup(13362)) ? null : ((expression.Body as UnaryExpression)?.Operand as MemberExpression ?? (MemberExpression) expression.Body).Member.Name + MemoryConverter.PublishGroup(13365) + value;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Get the description of a blocking object.
        /// </summary>
        /// <param name="blockingObject">Blocking object instance.</param>
        /// <returns>Reason, recursion count and waiting thread IDs.</returns>
        private static string FormatBlockingObject(BlockingObject blockingObject) {
            // Joins the reason and recursion count with the managed IDs of all waiting threads,
            // using texts from MemoryConverter.PublishGroup as separators.
            return string.Concat(blockingObject.Reason.ToString(), MemoryConverter.PublishGroup(47984), blockingObject.RecursionCount, MemoryConverter.PublishGroup(47993), string.Join(MemoryConverter.PublishGroup(13523), blockingObject.Waiters.Select(waiter => waiter.ManagedThreadId.ToString())));
        }

        /// <summary>
        /// Get the description (Method information) of the stack frame.
        /// </summary>
        /// <param name="frame">Stack frame instance.</param>
        /// <returns>Description (Method information).</returns>
        private static string FormatFrame(this ClrStackFrame frame) {
            try {
                // Produces the display string, a newline, then "ILOffset:Module.Method". A missing
                // method gives an empty name, and an offset of -1 means it could not be resolved.
                return string.Format("{0}\n{1}:{2}.{3}", frame.DisplayString, GetILOffset(frame), frame.ModuleName, frame.Method?.Name ?? "");
            } catch {
                // If building the full text throws, the display string alone is tried, and an
                // empty string is the last fallback, so one bad frame does not lose the whole
                // stack.
                try {
                    return frame.DisplayString;
                } catch {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Get the IL offset of the stack frame.
        /// </summary>
        /// <param name="frame">Stack frame instance.</param>
        /// <returns>IL offset.</returns>
        private static int GetILOffset(ClrStackFrame frame) {
            // Walks the IL-to-native map in order, expecting entries sorted by start address.
            UInt64 pointer = frame.InstructionPointer;
            int result = -1;
            if (frame.Method?.ILOffsetMap != null) {
                foreach (ILToNativeMap item in frame.Method.ILOffsetMap) {
                    // Once a range starts past the pointer, none of the later entries can contain
                    // it, so the nearest earlier offset stays as the result.
                    if (item.StartAddress > pointer) {
                        break;
                    }
                    // For example, with ranges 0x100–0x10F (IL 0) and 0x110–0x12F (IL 5) and a
                    // pointer of 0x120, the first range only sets result to 0 and the second
                    // contains the pointer, so it returns 5.
                    if (pointer <= item.EndAddress) {
                        return item.ILOffset;
                    }
                    // Remembers the last range that ended before the pointer. A pointer beyond
                    // every range therefore gets the final offset, and one before the first range
                    // keeps -1.
                    result = item.ILOffset;
                }
            }
            return result;
        }
        #endregion
    }
}
