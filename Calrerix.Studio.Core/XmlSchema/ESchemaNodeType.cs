/*
 * Kinds of XML schema node: document, element or attribute.
 */
using System;

namespace Calrerix.Studio.Core.XmlSchema
{
	public enum ESchemaNodeType
	{
		Document,
		Element,
		Attribute
	}
}
