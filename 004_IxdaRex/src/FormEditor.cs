/*
 * String extensions: a culture-invariant, case-insensitive containment test, and a
 * case-insensitive literal replace that escapes the search text and rewrites part of the
 * replacement first.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace IxdaRex;

public static class FormEditor
{
	public static bool PublishGroup(this string text, string value)
	{
		return CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, value, CompareOptions.IgnoreCase) >= 0;
	}

	public static string QuoteDrive(this string text, string oldValue, string newValue)
	{
		return Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace(MemoryConverter.PublishGroup(39913), MemoryConverter.PublishGroup(39916)), RegexOptions.IgnoreCase);
	}
}
