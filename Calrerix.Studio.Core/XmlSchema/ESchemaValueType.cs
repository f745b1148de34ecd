/*
 * Value-type options for schema nodes, with None as the default zero.
 */
namespace Calrerix.Studio.Core.XmlSchema
{
	public enum ESchemaValueType
	{
		None,
		Property,
		XPath,
		CustomXPath,
		Content,
		Grid,
		FixedValue,
		DynamicValue
	}
}
