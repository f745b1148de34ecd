using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerix.Studio.Core.Code
{
	#region StringExtensions

	public static class StringExtensions
	{
		public static int IndexOfAny(this string s, IEnumerable<string> anyOf, int startIndex, out string found)
		{
			found = null;

			for (int index = Math.Max(startIndex, 0); index < s.Length; index++)
			{
				foreach (var token in anyOf)
				{
					if (index <= s.Length - token.Length && string.Compare(s, index, token, 0, token.Length) == 0)
					{
						found = token;
						return index;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Explodes a string and returns leftmost part of the string. 
		/// </summary>
		/// <param name="s">The string object.</param>
		/// <param name="maxLeftChars">The amount of characters to be returned.</param>
		/// <returns>Specified amount of leftmost characters of the string object.</returns>
		public static string Left(this string s, int maxLeftChars)
		{
			return s.Substring(0, Math.Min(maxLeftChars, s.Length));
		}

		/// <summary>
		/// Explodes a string and returns leftmost part of the string. 
		/// </summary>
		/// <param name="s">The string object.</param>
		/// <param name="maxLeftChars">The amount of characters to be returned.</param>
		/// <returns>Specified amount of leftmost characters of the string object.</returns>
		public static string Left(this string s, int startOffset, int maxLeftChars)
		{
			return s.Substring(startOffset, Math.Min(maxLeftChars, s.Length - startOffset));
		}
	}

	#endregion
}
