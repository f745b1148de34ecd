/*
 * Contract for a project tree entry: name, paths, tooltip, icon, modified flag, parent and
 * children, plus XML persistence. Read takes a node and a namespace manager for prefixed names;
 * Write takes a parent node and element name and returns an XmlNode.
 */
using System.IO;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

using System.Windows.Media;
using System.Windows.Controls;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Core.Project
{
	public interface IProjectTreeItem
	{
		string Name { get; set; }
		string Path { get; }
		string FullPath { get; }
		object ToolTip { get; set; }
		ImageSource Icon { get; set; }
		bool IsModified { get; set; }

		ProjectItemBase ParentItem { get; }
		ProjectItemCollection ChildItems { get; }

		void Read(XmlNode xNode, XmlNamespaceManager xNM);
		XmlNode Write(XmlNode xParent, string nodeName);
	}	
}
