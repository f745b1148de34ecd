/*
 * Describes one change of a schema map: the node that changed and the controls it was mapped to
 * before and after. A change that concerns the whole map (cleared, loaded, target system edited)
 * carries no node and sets AllNodes.
 */
using System;
using System.Windows;

namespace Calrerix.Studio.Core.XmlSchema
{
	public delegate void SchemaMapChangedEventHandler(object sender, SchemaMapChangedEventArgs e);

	/// <summary>
	/// Arguments of the XmlSchemaMap.Changed event.
	/// </summary>
	public class SchemaMapChangedEventArgs : EventArgs
	{
		/// <summary>
		/// A change of the whole map.
		/// </summary>
		public SchemaMapChangedEventArgs()
		{
			AllNodes = true;
		}

		/// <summary>
		/// A change of one node.
		/// </summary>
		/// <param name="oldControl">Control the node was mapped to before the change (null if none).</param>
		/// <param name="newControl">Control the node is mapped to after the change (null if none).</param>
		/// <param name="node">The changed node.</param>
		public SchemaMapChangedEventArgs(FrameworkElement oldControl, FrameworkElement newControl, SchemaNode node)
		{
			OldControl = oldControl;
			NewControl = newControl;
			Node = node;
		}

		/// <summary>
		/// Gets the control the node was mapped to before the change.
		/// </summary>
		public FrameworkElement OldControl { get; private set; }

		/// <summary>
		/// Gets the control the node is mapped to after the change.
		/// </summary>
		public FrameworkElement NewControl { get; private set; }

		/// <summary>
		/// Gets the changed node (null when the whole map changed).
		/// </summary>
		public SchemaNode Node { get; private set; }

		/// <summary>
		/// Gets whether the change concerns the whole map rather than one node.
		/// </summary>
		public bool AllNodes { get; private set; }
	}
}
