/*
 * Pairs a schema node with the source mapping it holds, as found by SchemaNode.FindMappings, so
 * the mapping can be written out (e.g. to the clipboard) and later given back to the node.
 */
namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// A schema node together with its mapping.
	/// </summary>
	public class SchemaMappingInfo
	{
		public SchemaMappingInfo(SchemaNode node, SourceMapping mapping)
		{
			Node = node;
			Mapping = mapping;
		}

		/// <summary>
		/// Gets the mapped node.
		/// </summary>
		public SchemaNode Node { get; private set; }

		/// <summary>
		/// Gets the mapping of the node.
		/// </summary>
		public SourceMapping Mapping { get; private set; }
	}
}
