namespace CoreLib;

#if ANDROID
#else
using NGraphics;
#endif
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;

/// <summary>
/// Reads and writes INI style text.
/// </summary>
public class ActivityAttribute
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public ActivityAttribute()
    {
    }

    #region Documentation

    /// <summary>
    /// Parses INI style text into sections of name/value pairs.
    /// </summary>
    #endregion
    public static Dictionary<string, Dictionary<string, string>> PublishGroup(string text)
    {
        Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>()
        {
            { "", new Dictionary<string, string>() }
        };
        string content = text;
        string[] lines = content.Split('\n');
        string section = "";

        foreach (string line in lines)
        {
            if (line.StartsWith(ViewTree.PublishGroup(76790)))
            {
                if (line.EndsWith(ViewTree.PublishGroup(57036)))
                {
                    // Section
                    section = line.Substring(1, line.Length - 2);
                    if (!sections.ContainsKey(section))
                        sections[section] =
                            new Dictionary<string, string>();
                    continue;
                }
            }

            if (line.Contains(ViewTree.PublishGroup(5557)))
            {
                // Value?
                string[] pair = line.Split(new[] { '=' }, 2);
                string key = pair[0];
                string value = pair[1];
                sections[section].Add(key, value);
            }
        }

        return sections;
    }

    #region Documentation

    /// <summary>
    /// Writes sections of name/value pairs as INI style text.
    /// </summary>
    #endregion
    public static string QuoteDrive(Dictionary<string, Dictionary<string, string>> sections)
    {
        string result = "";

        foreach (var section in sections)
        {
            result = LineProvider.PublishGroup
            (
                new[]
                {
                    result,
                    ViewTree.PublishGroup(76790),
                    section.Key,
                    ViewTree.PublishGroup(57036),
                    ViewTree.PublishGroup(346)
                }
            );
            foreach (var pair in section.Value)
            {
                result = LineProvider.PublishGroup
                (
                    new[]
                    {
                        result,
                        pair.Key,
                        ViewTree.PublishGroup(5557),
                        pair.Value,
                        ViewTree.PublishGroup(346)
                    }
                );
            }
        }

        return result;
    }
}
