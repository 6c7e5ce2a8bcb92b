/*
 * Scores how alike two strings are, from 0 to 1. Each string has the matches of a regex pattern
 * removed and is lowercased, then their edit distance is scaled by the longer length.
 */
using System.Text.RegularExpressions;
using System;
namespace CoreLib
{
	public static class OptionsQueue
	{
        private static string PublishGroup(string colorInstance)
		{
            // Deletes every match of the pattern returned by ViewTree.PublishGroup(58393).
            return Regex.Replace(colorInstance, ViewTree.PublishGroup(58393), "");
        }

		public static float QuoteDrive(string colorInstance, string nextAddress)
		{
			var normalizedFirstString = PublishGroup(colorInstance).ToLowerInvariant();
			var normalizedSecondString = PublishGroup(nextAddress).ToLowerInvariant();
			
			var distance = NavigateControl(normalizedFirstString, normalizedSecondString);
			var maxLength = Math.Max(normalizedFirstString.Length, normalizedSecondString.Length);
			
			// For example "kitten" and "sitting" have distance 3 and longer length 7, giving (7 -
			// 3) / 7 ≈ 0.571; identical strings give 1.
			return (maxLength - distance) / (float)maxLength;
		}

        private static int NavigateControl(string colorInstance, string nextAddress)
		{
			// With one string empty, the distance is the other's length, because every character
			// must be inserted.
			if (string.IsNullOrEmpty(colorInstance))
			{
				return string.IsNullOrEmpty(nextAddress) ? 0 : nextAddress.Length;
			}

			if (string.IsNullOrEmpty(nextAddress))
			{
				return colorInstance.Length;
			}
			
			var firstStringLength = colorInstance.Length;
			var secondStringLength = nextAddress.Length;
			// Cell [i, j] holds the edit distance between the first i characters of one string and
			// the first j of the other.
			var distanceMatrix = new int[firstStringLength + 1, secondStringLength + 1];

			// Initialize the distance matrix
			for (var i = 0; i <= firstStringLength; i++)
			{
				distanceMatrix[i, 0] = i;
			}
			
			for (var j = 1; j <= secondStringLength; j++)
			{
				distanceMatrix[0, j] = j;
			}

			// Calculate the Levenshtein distance using dynamic programming
			for (var i = 1; i <= firstStringLength; i++)
			{
				for (var j = 1; j <= secondStringLength; j++)
				{
					// A matching character costs nothing, so the diagonal step carries the
					// previous distance forward unchanged.
					var cost = (nextAddress[j - 1] == colorInstance[i - 1]) ? 0 : 1;
                    var deletion = distanceMatrix[i - 1, j] + 1;
                    var insertion = distanceMatrix[i, j - 1] + 1;
                    var substitution = distanceMatrix[i - 1, j - 1] + cost;

					distanceMatrix[i, j] = Math.Min(Math.Min(deletion, insertion), substitution);
				}
			}

			return distanceMatrix[firstStringLength, secondStringLength];
		}
	}
}
