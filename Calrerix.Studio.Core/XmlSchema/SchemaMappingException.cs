/*
 * Raised for a schema node whose source ("control.Property") cannot be bound to a control of the
 * form. The message names the source and the node's name path (e.g. root/item).
 */
using System;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// Error in the mapping of a schema node.
	/// </summary>
	public class SchemaMappingException : Exception
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		/// <param name="source">The node source, "control.Property".</param>
		/// <param name="nodePath">Name path of the node.</param>
		/// <param name="innerException">The error met while binding the source (may be null).</param>
		public SchemaMappingException(string source, string nodePath, Exception innerException)
			: base(string.Format("Invalid mapping \"{0}\" of schema node \"{1}\"!", source, nodePath), innerException)
		{
		}
	}
}
