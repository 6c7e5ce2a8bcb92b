/*
 * Gathers diagnostic text from a ping server, a license service and the file system. Each step
 * runs through Utils.ConnectionSetSymbolDictionary.PublishGroup with its own time limit and the
 * caller's cancellation token. The methods turn a cancellation or failure inside that call into a
 * message string instead of throwing, so a caller can assemble a report even when some sources
 * hang or fail. FindXmlFile differs in one way: after each set it rethrows a pending cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;
using System.Linq;

namespace CoreLib
{
    public static class BuilderToken
    {
        /// <summary>
        /// Pairs a base file path with the description used as its label in FindXmlFile output.
        /// </summary>
        public class AssemblySet
        {
            public string Path { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Waits at most five seconds. The integrity entries are joined with a separator and
        /// prefixed by a fixed label.
        /// </summary>
        public static async Task<string> PublishGroup(IPingServer server, CancellationToken cancellationToken)
        {
            try
            {
                return await Utils.ConnectionSetSymbolDictionary.PublishGroup(() =>
                {
                    var integrity = server.GetDatabaseIntegrity();           
                    return BookmarkType.PublishGroup(ViewTree.PublishGroup(147815),string.Join(ViewTree.PublishGroup(57955), integrity));
                }, TimeSpan.FromSeconds(5), cancellationToken);
            }           
            catch (OperationCanceledException)
            {
                return ViewTree.PublishGroup(147844);
            }
            catch (Exception ex)
            {
                return BookmarkType.PublishGroup(ViewTree.PublishGroup(147961),ex.Message);
            }
        }


        /// <summary>
        /// Requests debug info with both flags set. On failure the caller still gets an array,
        /// holding a single message line.
        /// </summary>
        public static async Task<string[]> QuoteDrive(ILicenseService licenseService, CancellationToken cancellationToken)
        {
            try
            {
                return await Utils.ConnectionSetSymbolDictionary.PublishGroup(() =>
                {
                    return licenseService.GetDebugInfo(true, true);
                }, TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                string[] lines = new string[1] { ViewTree.PublishGroup(148062) }; 
                return lines;
            }
            catch (Exception ex)
            {
                string[] errorLines = new string[1] { BookmarkType.PublishGroup(ViewTree.PublishGroup(148169), ex.Message) };
                return errorLines;
            }
        }

        /// <summary>
        /// Both counts are read inside one timed call and formatted together, so the result holds
        /// both numbers or a message, never one count alone.
        /// </summary>
        public static async Task<string> NavigateControl(IPingServer server, CancellationToken cancellationToken)
        {
            try
            {              
                return await Utils.ConnectionSetSymbolDictionary.PublishGroup(() =>
                {                  
                    int collectorCount = server.CollectorCount();
                    int runningCount = server.RunningCollectorCount();
                    return string.Format(ViewTree.PublishGroup(148258), collectorCount, runningCount); 
                }, TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return ViewTree.PublishGroup(148341);
            }
            catch (Exception ex)
            {
                return BookmarkType.PublishGroup(ViewTree.PublishGroup(148450),ex.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when the file is absent, otherwise its length formatted by
        /// Utils.AspectTreeSymbolDictionary. Unlike its siblings, this method handles
        /// TimeoutException rather than OperationCanceledException, so a cancellation exception
        /// reaches the general handler and its message is reported.
        /// </summary>
        public static async Task<string> AllocateFile(string folder, CancellationToken cancellationToken)
        {
            var result = "";
            try
            {
                return result = await Utils.ConnectionSetSymbolDictionary.PublishGroup(() =>
                {                  
                    var file = Path.Combine(folder, ViewTree.PublishGroup(19472));
                    if (!File.Exists(file))
                        return string.Empty;
                    return result = Utils.AspectTreeSymbolDictionary.PublishGroup(new FileInfo(file).Length);
                }, TimeSpan.FromSeconds(3), cancellationToken);
            }
            catch (TimeoutException)
            {
                result = ViewTree.PublishGroup(148543);
            }
            catch (Exception ex)
            {
                result = BookmarkType.PublishGroup(ViewTree.PublishGroup(148658), ex.Message);
            }
            return result;
        }

        public static async Task<string> FindXmlFile(IEnumerable<AssemblySet> sets, CancellationToken cancellationToken)
        {
            var results = new List<string>();          
            // The empty extension comes first, so the base path itself is checked before the two
            // suffixed variants.
            var extensions = new string[] { "", ViewTree.PublishGroup(148786), ViewTree.PublishGroup(148795) };

            foreach (var set in sets)
            {
                try
                {
                    var line = await Utils.ConnectionSetSymbolDictionary.PublishGroup(() =>
                    {                       
                        var basePath = set.Path;
                        var header = BookmarkType.PublishGroup(set.Description, ViewTree.PublishGroup(148777));
                        bool found = false;
                        List<string> sizes = new List<string>();                       
                        foreach (var extension in extensions)
                        {
                            // Errors for one candidate file are swallowed so the others can still
                            // be reported.
                            try
                            {
                                var file = BookmarkType.PublishGroup(basePath, extension);
                                if (File.Exists(file))
                                {
                                    sizes.Add(BookmarkType.PublishGroup(Utils.AspectTreeSymbolDictionary.PublishGroup(new FileInfo(file).Length), extension));
                                    found = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                        // A set with no existing file returns null and is left out of the result
                        // rather than reported.
                        if (found == false)
                            return null;
                        // Example: if only the base path and one suffixed variant exist, the line
                        // holds the header followed by two size entries, each tagged with its
                        // extension.
                        return BookmarkType.PublishGroup(header, string.Join(ViewTree.PublishGroup(147802), sizes));
                    }, TimeSpan.FromSeconds(2.5), cancellationToken);
                    if (line != null)
                        results.Add(line);
                }
                catch (OperationCanceledException)
                {
                    results.Add(ProcessInfo.PublishGroup(ViewTree.PublishGroup(148804), set.Description, ViewTree.PublishGroup(148875)));
                }
                catch (Exception exception)
                {
                    results.Add(XmlFileAttribute.PublishGroup(ViewTree.PublishGroup(148924), set.Description, ViewTree.PublishGroup(148973), exception.Message));
                }
                // Checked after every set, so a cancellation that arrives between sets ends the
                // loop by throwing instead of returning partial results.
                cancellationToken.ThrowIfCancellationRequested();
            }
            
            return string.Join(ViewTree.PublishGroup(304), results);           
        }
    }
}
