/*
 * Extracts the summary text and the named param texts from the XML doc comments in a member's
 * leading trivia. ParseTrivia gathers the structured trivia, and the private constructor flattens
 * each piece onto one line and parses them together; Summary and GetParam then read the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Calrerix.Studio.Core.Code
{
	public class DocumentationComments
	{
		string _summary;
		Dictionary<string, string> _docCommentsParams;

		private DocumentationComments(IEnumerable<string> commentsXml)
		{
			// Wrapping everything in one synthetic root lets several comment blocks, each with its
			// own top-level elements, parse as a single document.
			var xmlBuilder = new StringBuilder("<xdc>");
			foreach (var comment in commentsXml)
				xmlBuilder.Append(NormalizaWhitespaces(comment));
			xmlBuilder.Append("</xdc>");

			_docCommentsParams = new Dictionary<string, string>();
			// Any XML error is swallowed, which leaves Summary null and the parameter table empty
			// or partly filled. A repeated param name keeps the last text.
			try
			{
				var root = XDocument.Parse(xmlBuilder.ToString()).Root;
				foreach (var el in root.Elements())
				{
					switch (el.Name.LocalName)
					{
						case "summary":
							{
								_summary = el.Value.Trim();
								break;
							}
						case "param":
							{
								var name = el.Attribute("name");
								if (name != null)
								{
									_docCommentsParams[name.Value] = el.Value.Trim();
								}
								break;
							}
					}
				}
			}
			catch { }
		}

		public string Summary { get { return _summary; } }

		public string GetParam(string name)
		{
			string val;
			return _docCommentsParams.TryGetValue(name, out val) ? val : null;
		}

		public static DocumentationComments ParseTrivia(SyntaxTriviaList triviaList)
		{
			var commentsXml = new List<string>();
			foreach (var leadingTrivia in triviaList)
				if (leadingTrivia.HasStructure && !leadingTrivia.IsDirective) commentsXml.Add(leadingTrivia.ToString());

			return new DocumentationComments(commentsXml);
		}

		/// <summary>
		/// E.g. "/// &lt;summary&gt;\n/// Hi\n/// &lt;/summary&gt;" becomes "&lt;summary&gt; Hi
		/// &lt;/summary&gt;", whose trimmed value is "Hi".
		/// </summary>
		private string NormalizaWhitespaces(string xml)
		{
			var strippedXml = new StringBuilder(xml);

			// Remove comment leaders.
			strippedXml.Replace("///", "");
			// Replace white-spaces (including new lines) with spaces.
			for (int i = strippedXml.Length - 1; i >= 0; i--)
				if (char.IsWhiteSpace(strippedXml[i])) strippedXml[i] = ' ';
			// Remove double spaces.
			while (strippedXml.ToString().Contains("  ")) strippedXml.Replace("  ", " ");

			return strippedXml.ToString().Trim();
		}
	}
}
