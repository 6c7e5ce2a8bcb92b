/*
 * Formats the help text of the fluent command-line parser. It starts with a blank line and then
 * the header, if one is set. After that it writes one tab-separated line per option that has a
 * description. Options with a short name come first, ordered by short name. An empty option list
 * yields only `NoOptionsText`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Fclp;
using Fclp.Internals;
using Fclp.Internals.Extensions;

namespace IxdaRex
{
    public partial class LineContext : ICommandLineOptionFormatter
    {
        public string Header { get; set; }
        public string ValueText { get; set; }
        public string DescriptionText { get; set; }
        public string NoOptionsText { get; set; }

        /// <summary>
        /// True when a header is set to print above the options.
        /// </summary>
        public bool PublishGroup => !string.IsNullOrEmpty(Header);

        public LineContext()
        {
            ValueText = "Value";
            DescriptionText = "Description";
            NoOptionsText = "No Options";
        }

        /// <summary>
        /// Option text, a tab, then the description, then a newline. For example, `ShortName` "?",
        /// `LongName` "Help" and description "Show help" give "-?, -Help\tShow help\n".
        /// </summary>
        public const string LineFormat = "{0}\t{1}\n";
        public string Format(IEnumerable<ICommandLineOption> options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Reuses the caller's array when it is one, so the options are enumerated only once.
            var enumerable = options as ICommandLineOption[] ?? options.ToArray();
            if (!enumerable.Any())
            {
                // An empty list returns `NoOptionsText` alone, without the leading blank line or
                // the header.
                return NoOptionsText;
            }

            var helpText = new StringBuilder();
            helpText.AppendLine();

            if (PublishGroup)
            {
                helpText.AppendLine(Header);
                helpText.AppendLine();
            }

            // Sorting descending on a bool puts `true` first, so options that have a short name
            // come before those that don't.
            var chopped = enumerable.OrderByDescending(a => !a.ShortName.IsNullOrWhiteSpace()).ThenBy(a => a.ShortName);
            
            foreach (var option in chopped.ToList())
            {
                // Options with no description get no line at all, even though they are still
                // parsed.
                if (!string.IsNullOrEmpty(option.Description))
                {
                   helpText.AppendFormat(CultureInfo.CurrentUICulture, LineFormat, new[] { BuildOptionText(option), option.Description });                   
                }
            }

            return helpText.ToString();
        }

        private static string BuildOptionText(ICommandLineOption option)
        {
            if (option.ShortName.IsNullOrWhiteSpace())
            {
                // The "-" argument fills `{0}`, which the format never uses, so the long name gets
                // a single dash. For example, "Help" becomes "-Help".
                return string.Format("-{1}", "-", option.LongName);
            }
            else if (option.LongName.IsNullOrWhiteSpace())
            {
                return string.Format("-{1}", "-", option.ShortName);
            }
            else
            {
                // Both names are given one dash each, for example "-?, -Help".
                return string.Format("-{0}, -{1}", option.ShortName, option.LongName);
            }
        }
    }
}
