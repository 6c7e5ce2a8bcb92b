using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using CoreLib;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Seldevel.Model;
using Seldevel.WebInterface.Models;

namespace WebInterface
{
    /// <summary>
    /// The web interface's one page, made by code: the traces and summaries with a link or form for
    /// each command, and the table of the trace or summary shown, in the columns the web knows.
    /// </summary>
    public class ConfigTreeSymbolDictionary
    {
        private readonly PageTableSymbolDictionary state;

        public ConfigTreeSymbolDictionary(PageTableSymbolDictionary state)
        {
            this.state = state;
        }

        public object FindXmlFile(ServerSet span, MemoryDictionary traceSummary, HttpRequest request)
        {
            var html = new StringBuilder("<!DOCTYPE html><html><body>");
            var summaryIDs = state.PublishGroup.GetAllSummaryDetails()
                .Select(details => SummaryID(details.UniqueID)).ToList();

            html.Append("<ul>");
            foreach (var data in state.PublishGroup.GetCollectorSessionData())
            {
                var id = data.CollectorID;
                html.Append("<li>").Append(Link("cmd", id, state.PublishGroup.GetCollectorByID(id)?.OriginalTarget ?? id));
                foreach (var command in new[] { "cmd/stoptrace", "cmd/resumetrace", "cmd/resettrace", "cmd/close", "getsampledata" })
                    html.Append(' ').Append(Link(command, id, command));
                html.Append("</li>");
            }
            foreach (var summaryID in summaryIDs)
            {
                var summary = state.QuoteBookmark(summaryID);
                html.Append("<li>").Append(Link("cmd", summaryID, summary?.Name ?? summaryID))
                    .Append(' ').Append(Link("cmd/closesummary", summaryID, "cmd/closesummary")).Append("</li>");
            }
            html.Append("</ul>");
            html.Append(Form("cmd/newtarget", "target"))
                .Append(Form("cmd/newtargetwithagent", "Target", "ConfigurationID", "hubSentinelID", "Interval"))
                .Append(Form("cmd/newsummary", "name", "addhost"));

            if (span != null)
            {
                var rows = span.TraceGraphViewModel.UncheckPane().ToList();
                Table(html, span.ColDefs, rows, row => string.Join(" ", summaryIDs.Select(summaryID =>
                    Link("cmd/addhost", summaryID, "cmd/addhost", HostID(span.CollectorID, row)))));
                html.Append("<img src=\"/getimage?ID=").Append(Uri.EscapeDataString(span.CollectorID)).Append("\">");
            }
            if (traceSummary != null)
            {
                var summaryID = SummaryID(traceSummary.UniqueID);
                var items = traceSummary.IncreasePlugin();
                Table(html, traceSummary.ColDefs, items.Select(item => item.ln).ToList(), row => Link("cmd/removefromsummary", summaryID,
                    "cmd/removefromsummary", HostID(row.Collector?.CollectorID, row)));
                html.Append(Form("cmd/renamesummary", "name", "ID=" + summaryID))
                    .Append(Form("cmd/addhost", "host", "ID=" + summaryID));
            }
            html.Append("</body></html>");
            return new ContentResult { Content = html.ToString(), ContentType = "text/html; charset=utf-8" };
        }

        /// <summary>
        /// The web column each column definition shows as; columns the web does not know are left out.
        /// </summary>
        private static WebColumnType? Kind(ColumnDef column)
        {
            if (MemoryLoaderSymbolDictionary.PublishGroup(column) != null) return WebColumnType.Hop;
            if (column is FunctionDesigner) return WebColumnType.ErrCount;
            if (column is FileCollection) return WebColumnType.PacketLoss;
            if (PaneSerializerSymbolDictionary.PublishGroup(column) != null) return WebColumnType.IPAddress;
            if (PcitureAttributeSymbolDictionary.PublishGroup(column) != null) return WebColumnType.DNSName;
            if (column is BookmarkEditor) return WebColumnType.Avg;
            if (column is PcitureHelper) return WebColumnType.Min;
            if (column is PackageEditor) return WebColumnType.Max;
            if (column is GroupEditor) return WebColumnType.Cur;
            if (BuilderTokenSymbolDictionary.PublishGroup(column) != null) return WebColumnType.Graph;
            if (ActionOptionsSymbolDictionary.PublishGroup(column) != null) return WebColumnType.Agent;
            if (IconAttributeSymbolDictionary.PublishGroup(column) != null) return WebColumnType.RouteLength;
            return null;
        }

        private static void Table(StringBuilder html, BitmapTable colDefs, List<DirectoryStack> rows, Func<DirectoryStack, string> commands)
        {
            var columns = colDefs.Where(column => column.Visible && Kind(column) != null && Kind(column) != WebColumnType.Graph).ToList();
            html.Append("<table><tr>");
            foreach (var column in columns)
                html.Append("<th>").Append(Kind(column)).Append("</th>");
            html.Append("</tr>");
            foreach (var row in rows)
            {
                html.Append("<tr>");
                foreach (var column in columns)
                    html.Append("<td>").Append(WebUtility.HtmlEncode(column.DisplayText(row))).Append("</td>");
                html.Append("<td>").Append(row.Host == null ? "" : commands(row)).Append("</td></tr>");
            }
            html.Append("</table>");
        }

        /// <summary>
        /// A summary's ID on the page, in the form the commands read back.
        /// </summary>
        private static string SummaryID(string uniqueID)
        {
            return ConditionTokenSymbolDictionary.PublishGroup(DriveListSymbolDictionary.PublishGroup(645), ConditionStreamSymbolDictionary.QuoteDrive(uniqueID));
        }

        private static string HostID(string collectorID, DirectoryStack row)
        {
            return collectorID + PageTableSymbolDictionary.HostSeparator + row.Host?.HostID;
        }

        private static string Link(string path, string id, string text, string host = null)
        {
            var query = "?ID=" + Uri.EscapeDataString(id) + (host == null ? "" : "&host=" + Uri.EscapeDataString(host));
            return "<a href=\"/" + path + query + "\">" + WebUtility.HtmlEncode(text) + "</a>";
        }

        /// <summary>
        /// A GET form for one command: a text field per name, a hidden field per "name=value".
        /// </summary>
        private static string Form(string path, params string[] fields)
        {
            var form = new StringBuilder("<form action=\"/" + path + "\" method=\"get\">");
            foreach (var field in fields)
            {
                var parts = field.Split(new[] { '=' }, 2);
                form.Append(parts.Length > 1
                    ? "<input type=\"hidden\" name=\"" + parts[0] + "\" value=\"" + WebUtility.HtmlEncode(parts[1]) + "\">"
                    : parts[0] + " <input name=\"" + parts[0] + "\"> ");
            }
            return form.Append("<input type=\"submit\" value=\"" + path + "\"></form>").ToString();
        }
    }
}
