namespace Calrerix.Studio.Core.XmlSchema
{
	public delegate void SchemaMapChangedEventHandler(object sender, SchemaMapChangedEventArgs e);
}
