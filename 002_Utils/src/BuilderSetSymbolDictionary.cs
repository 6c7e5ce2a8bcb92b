using System;
using System.Collections.Generic;

namespace Utils
{
    public static class BuilderSetSymbolDictionary
    {
        /// <summary>
        /// "key=value" lines to a dictionary. The value is everything after the first '=', lines
        /// without one are skipped, and a later key wins.
        /// </summary>
        public static Dictionary<string, string> PublishGroup(string text)
        {
            var result = new Dictionary<string, string>();
            foreach (var line in (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    result[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
            return result;
        }
    }
}
