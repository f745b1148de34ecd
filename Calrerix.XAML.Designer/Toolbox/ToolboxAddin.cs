namespace Calrerix.XAML.Designer.Toolbox
{
    using System;
    using System.IO;
    using Calrerix.Studio.Core;
    using Calrerix.Studio.Core.Configuration;
    using Calrerix.Studio.Core.Toolbox;
    using Calrerix.XAML.Designer.Project;

    /// <summary>
    /// Implements a default toolbox definitions.
    /// </summary>
    public class ToolboxAddin : IToolboxAddin
    {
        /// <summary>
        /// Filename of definitions of all custom registered controls.
        /// </summary>
        public const string CUSTOM_DEF_FILENAME = "Custom.ToolboxDefinition.xml";

        private IStudioSandbox _sandBox;

        private ToolboxDefinitionRelations _toolsCache;

        /// <summary>
        /// Initializes this addin.
        /// </summary>
        /// <param name="sandBox">Entry point of potential consumer.</param>
        public void Initialize(IStudioSandbox sandBox)
        {
            _sandBox = sandBox;
        }

        /// <summary>
        /// Initializes toolbox definition on first call and returns it.
        /// </summary>
        /// <returns>Instance of <see cref="ToolboxDefinitionRelations"/> initialized with toolbox structures for document types.</returns>
        public ToolboxDefinitionRelations GetToolboxInfos()
        {
            if (_toolsCache == null)
            {
                _toolsCache = new ToolboxDefinitionRelations();

                try
                {
                    // Init standard controls definitions
                    // for tree and non-tree (div) layouts.
                    ToolboxDefinition treeDef = new ToolboxDefinition();
                    ToolboxDefinition divDef = new ToolboxDefinition();

                    // Init custom controls definition.
                    // Include custom controls only if at least one control is specified.
                    ToolboxDefinition customDef = LoadCustomToolbox(_sandBox);

                    treeDef.LoadTemplate("Calrerix.XAML.Designer;component/Toolbox/Canvas.ToolboxDefinition.xml");
                    divDef.LoadTemplate("Calrerix.XAML.Designer;component/Toolbox/DivPanel.ToolboxDefinition.xml");

                    ToolboxDefinition[] allTreeDefs;
                    ToolboxDefinition[] allDivDefs;
                    if (customDef != null)
                    {
                        allTreeDefs = new ToolboxDefinition[2];
                        allDivDefs = new ToolboxDefinition[2];

                        allTreeDefs[1] = customDef;
                        allDivDefs[1] = customDef;
                    }
                    else
                    {
                        allTreeDefs = new ToolboxDefinition[1];
                        allDivDefs = new ToolboxDefinition[1];
                    }

                    allTreeDefs[0] = treeDef;
                    allDivDefs[0] = divDef;

                    // Register document type toolbox definitions.
                    _toolsCache[XamlProjectType.UidDocTypeWpf] = allTreeDefs;
                    _toolsCache[XamlProjectType.UidDocTypeWpfMulti] = allTreeDefs;
                    _toolsCache[XamlProjectType.UidDocTypeWpfView] = allTreeDefs;
                    _toolsCache[XamlProjectType.UidDocTypeWpfDiv] = allDivDefs;
                    _toolsCache[XamlProjectType.UidDocTypeWpfSL] = allTreeDefs;
                }
                catch (Exception excep)
                {
                    _sandBox.ShowException(new Exception("Failed to load Custom toolbox definitions!", excep));
                }
            }

            return _toolsCache;
        }

        /// <summary>
        /// Loads definition of all custom registered controls.
        /// </summary>
        /// <param name="sandBox">An object to be used as an endpoint for caller application.</param>
        /// <returns>Custom controls of some known type.</returns>
        private ToolboxDefinition LoadCustomToolbox(IStudioSandbox sandBox)
        {
            ToolboxDefinition result = new ToolboxDefinition();

            // Dynamically load assemblies from Plugins folder.
            string path = PluginsManager.PluginsPathV92;

            if (!Directory.Exists(path) || !StudioConfig.IsClickOnceInstall)
            {
                // Check again, but on local location.
                path = PluginsManager.PluginsPathLocal;
            }

            Directory.CreateDirectory(path);
            Exception allExceptions = null;
            foreach (string asm in Directory.GetFiles(path, "*.dll"))
            {
                try
                {
                    TypeHelper.LoadAssembly(asm);
                }
                catch (Exception excep)
                {
                    allExceptions = new Exception(excep.Message, allExceptions ?? excep);
                }
            }

            if (allExceptions != null)
            {
                allExceptions = new Exception("One or more plugin assemblies failed to load!", allExceptions);
                sandBox.ShowException(allExceptions);
            }

            string fName = Path.Combine(path, CUSTOM_DEF_FILENAME);

            if (!File.Exists(fName))
            {
                // Copy default template for custom controls toolbox definition.
                ResHelper.LoadXml("Calrerix.XAML.Designer;component/Toolbox/Custom.ToolboxDefinition.xml").Save(fName);
            }

            result.LoadTemplate(fName);

            // Return only if at least one control is specified.
            return GetCustomControlsCount(result) == 0 ? null : result;
        }

        private int GetCustomControlsCount(ToolboxDefinition tbi)
        {
            int res = 0;

            foreach (ToolboxGroup group in tbi.Groups)
            {
                res += group.Items.Length;
            }

            return res;
        }
    }
}
