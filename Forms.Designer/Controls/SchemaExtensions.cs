/*
 * Walks from a schema node up through its parent elements, testing reference identity, to decide
 * whether it is, or lies under, another node.
 */
using System;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Controls
{
	internal static class SchemaExtensions
	{
		public static bool IsSelfOrDescendantOf(this SchemaNode node, SchemaNode other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			for (var p = node; p != null; p = p.ParentElement)
			{
				if (ReferenceEquals(p, other))
					return true;
			}
			return false;
		}
	}
}
