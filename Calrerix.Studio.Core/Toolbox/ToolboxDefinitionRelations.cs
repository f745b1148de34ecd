/*
 * The toolbox definitions a toolbox add-in offers, keyed by the GUID of the document type they
 * serve. One document type may combine several definitions (e.g. standard and custom controls).
 */
using System;
using System.Collections.Generic;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Maps document type GUIDs to the toolbox definitions used for them.
    /// </summary>
    public class ToolboxDefinitionRelations : Dictionary<Guid, ToolboxDefinition[]>
    {
    }
}
