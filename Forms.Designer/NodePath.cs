/*
 * Builds a slash-separated text path from a schema node up to its root and parses such a path back
 * into parts. Create walks ParentElement links and puts each node's formatted name and bracketed
 * sibling count in front of the path. Parse splits on slashes outside {namespace} braces and
 * passes each segment to NodePathPart.TryParse. TryParse extracts the namespace, name, index and @
 * attribute marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio
{
	class NodePath
	{

		public static string Create(SchemaNode node)
		{
			var path = new StringBuilder();
			while (node != null)
			{
				if (path.Length > 0)
					path.Insert(0, '/');

				// The bracketed index goes in at position 0 first and the name is inserted in
				// front of it, so each segment reads name[n].
				var name = GetElementIndex(node);
				if (!string.IsNullOrEmpty(name))
					path.Insert(0, name);
				path.Insert(0, node.FormatName());
				node = node.ParentElement;
			}
			return path.ToString();
		}

		public static IList<NodePathPart> Parse(string path)
		{
			// Blank input returns null rather than an empty list, while any segment that TryParse
			// rejects throws ArgumentException.
			if (string.IsNullOrWhiteSpace(path))
				return null;
			var partStrings = SplitPath(path);
			var parts = new List<NodePathPart>(partStrings.Length);
			foreach (var partString in partStrings)
			{
				NodePathPart part;
				if (NodePathPart.TryParse(partString, out part))
					parts.Add(part);
				else
					throw new ArgumentException("Bad node path!");
			}
			return parts;
		}

		private static string GetElementIndex(SchemaNode rootNode)
		{
			var element = rootNode as SchemaElement;
			// Nodes that are not elements, and the root element, get no index.
			if (element == null || element.ParentElement == null)
				return "";
			// Counts the children of the parent with the same name and namespace up to this one,
			// starting at -1, so the first of them gives [0] (the position Parse's readers look
			// for). The walk stops at the first sibling that is not a SchemaElement.
			int count = -1;
			for (var node = element.ParentElement.FirstChildElement; node != null; node = node.NextNodeType as SchemaElement)
			{
				if (node.NodeName == element.NodeName && node.Namespace == element.Namespace)
					count++;
				if (node == element)
					break;
			}
			return string.Format("[{0}]", count);
		}

		private static string[] SplitPath(string path)
		{
			bool inNamespace = false;
			int last = 0;
			var list = new List<string>();
			// Slashes inside braces belong to a namespace and don't split: "{a/b}x[0]/y" gives
			// "{a/b}x[0]" and "y". Empty segments from doubled or leading slashes are dropped.
			for (int i = 0; i < path.Length; i++)
			{
				switch (path[i])
				{
					case '{':
						inNamespace = true;
						continue;
					case '}':
						inNamespace = false;
						continue;
				}
				if (path[i] == '/')
				{
					if (!inNamespace)
					{
						if (i - last > 0)
							list.Add(path.Substring(last, i - last));
						last = i + 1;
					}
				}
			}
			if (last != path.Length)
				list.Add(path.Substring(last));
			return list.ToArray();
		}
	}

	class NodePathPart
	{
		public string Name { get; set; }
		public string Namespace { get; set; }
		public int Index { get; set; } = 0;
		public bool IsAttribute { get; set; }

		/// <summary>
		/// Parses one segment in a single pass; last holds the most recent delimiter so the text
		/// between delimiters can be cut out. For "{ns}name[2]", '}' stores Namespace "ns", '['
		/// stores Name "name" and ']' parses Index 2. An @ sets IsAttribute, and the text after it
		/// becomes Name at the end, as does the text after the namespace of a segment without index.
		/// </summary>
		public static bool TryParse(string s, out NodePathPart part)
		{
			part = null;
			int last = -1;
			bool isNameEmpty = true;
			bool isNamespace = false;
			bool inNamespace = false;
			bool inIndex = false;
			bool isIndex = false;
			bool isNameChar = true;

			NodePathPart result = new NodePathPart();
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				switch (ch)
				{
					case '{':
						if (inNamespace || !isNameEmpty)
							return false;
						inNamespace = true;
						isNameEmpty = false;
						isNamespace = true;
						isNameChar = false;
						last = i;
						break;

					case '}':
						if (!inNamespace)
							return false;
						if (isNamespace)
						{
							isNameEmpty = false;
							isNamespace = false;
							isNameChar = true;
							inNamespace = false;
							result.Namespace = s.Substring(last + 1, i - last - 1);
							last = i;
						}
						break;

					case '@':
						if (!inNamespace)
						{
							result.IsAttribute = true;
							last = i;
						}
						break;

					case '[':
						if (result.IsAttribute)
							return false;
						if (!inNamespace)
						{
							isIndex = true;
							result.Name = s.Substring(last + 1, i - last - 1);
							last = i;
						}
						break;

					case ']':
						if (!inNamespace && inIndex)
						{
							isNameChar = false;
							inIndex = false;
							isIndex = false;
							int index;
							if (int.TryParse(s.Substring(last + 1, i - last - 1), out index))
								result.Index = index;
							else
								return false;
						}
						break;

					default:
						if (isNameChar)
							inIndex = true;
						// After '[', any non-digit before ']' makes the segment invalid, so
						// negative indexes are refused.
						if (isIndex && !char.IsDigit(s[i]))
							return false;
						break;
				}
			}

			if (result.IsAttribute || result.Name == null)
				result.Name = s.Substring(last + 1);

			part = result;
			return true;
		}
	}
}
