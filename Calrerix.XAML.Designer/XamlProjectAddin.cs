using System;
using System.IO;
using System.Linq;
using System.Windows;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Options;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.XAML.Designer.Editors.Resources;
using Calrerix.XAML.Designer.Options;
using Calrerix.XAML.Designer.Options.Controls;
using Calrerix.XAML.Designer.Project;

namespace Calrerix.XAML.Designer
{
    /// <summary>
    /// Реализация интерфейса расширения реализующего проект
    /// </summary>
    public class XamlProjectAddin : IProjectAddin
    {
        private const string StatusIconKey_SrvUrl = "FormsDesigner_Status_IconKey_SrvUrl";
        private static Type[] _projectTypes; // Типы проектов, которые реализуются плагином
        private static ResourceDictionary[] _rds; // Ресурсы, загружаемые приложением при загрузке проекта
        private static OptionsInfoGroup _options; // Описания и контролы опций текущего аддина
        private static IStudioSandbox _studioSandbox;

        /// <summary>
        /// Страндартный конструктор класса
        /// </summary>
        static XamlProjectAddin()
        {
            _projectTypes = new System.Type[] { typeof(XamlProjectType) };
            _rds = new ResourceDictionary[] { ResourceHelper.Load("/Editors/ToolsResources.xaml") };
            var options = new OptionsInfoGroup("eForms Designer");
            options.SubOptions = new OptionsInfo[]
            {
                new OptionsInfo("General", new OptionsGeneralControl()),
                new OptionsInfo("Editors", new OptionsEditorsControl())
            };
            _options = options;

            ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statSrvUrl.png", StatusIconKey_SrvUrl);
        }

        internal static IStudioSandbox StudioSandbox { get { return _studioSandbox; } }

        /// <summary>
        /// Типы проектов, которые реализуются плагином
        /// </summary>
        public Type[] ProjectTypes { get { return _projectTypes; } }

        /// <summary>
        /// Ресурсы, загружаемые приложением при загрузке проекта
        /// </summary>
        public ResourceDictionary[] Resources { get { return _rds; } }

        /// <summary>
        /// Описания и контролы опций текущего аддина
        /// </summary>
        public OptionsInfoBase Options { get { return _options; } }

        /// <summary>
        /// Инициализация аддина
        /// </summary>
        /// <param name="studioSandbox">Доступ к объектам, управляющим студией</param>
        public void Initialize(IStudioSandbox studioSandbox)
        {
            _studioSandbox = studioSandbox;

            ShowServerUrl();
        }

        /// <summary>
        /// Если имеется каталог пользовательских плагинов, то его содержимое копируется в папку плагинов приложения
        /// </summary>
        /// <param name="sourceFolder">Папка плагинов приложения</param>
        public void Upgrade(string sourceFolder)
        {
            if (StudioConfig.IsClickOnceInstall)
            {
                var pm = new PluginsManager(Path.Combine(sourceFolder, PluginsManager.PluginsFolderName));
                pm.CopyAll();

                // Слияние т. к. файл дефиниций тулбокса может тоже меняться в обновлениях изначальных плагинов
                MergeCustomDefinitions(@"Calrerix.XAML.Designer;component/Toolbox/Custom.ToolboxDefinition.xml");

                PluginsManager pmCustom = new PluginsManager();
                pmCustom.IgnoreFile(@"Custom.ToolboxDefinition.xml");
                pmCustom.CopyAll();
            }
        }

        /// <summary>
        /// Сливает файл определений тулбокса из ресурсов Uri с файлом тулбокса из плагинов
        /// </summary>
        /// <param name="customDefUri">Uri ресурса определений тулбокса</param>
        /// <returns>True - изменения были сделаны, иначе - False</returns>
        private bool MergeCustomDefinitions(string customDefUri)
        {
            string pathToCustomDef = Path.Combine(PluginsManager.PluginsPathV92, @"Custom.ToolboxDefinition.xml");

            var defResXML = ResHelper.LoadXml(customDefUri);

            if (File.Exists(pathToCustomDef))
            {
                var defLocalXML = XmlHelper.Load(pathToCustomDef);

                var tdef = new ToolboxDefinition();

                decimal? lver = tdef.GetTemplateVersion(defLocalXML);
                decimal? rver = tdef.GetTemplateVersion(defResXML);

                if (rver.HasValue && (!lver.HasValue || rver.Value > lver.Value))
                {
                    PluginsManager.Log("Merging definitions: \"{0}\" to \"{1}\"", customDefUri, pathToCustomDef);

                    defResXML = ToolboxDefinition.Merge(defLocalXML, defResXML);

                    defResXML.Save(pathToCustomDef);
                    return true;
                }
            }
            else
            {
                defResXML.Save(pathToCustomDef);
                PluginsManager.Log("Created custom definition file: \"{0}\".", pathToCustomDef);

                // Если её нету в предыдущем каталоге, то создаём в пользовательском, ведь проект скопируется в эту папку
                pathToCustomDef = Path.Combine(PluginsManager.PluginsPathLocal, @"Custom.ToolboxDefinition.xml");
                if (!File.Exists(pathToCustomDef))
                {
                    defResXML.Save(pathToCustomDef);
                    PluginsManager.Log("Created custom definition file: \"{0}\".", pathToCustomDef);
                }
            }
            return false;
        }

        internal static void ShowServerUrl()
        {
            string shortServerUrl = FormsDesignerOptions.LegacyFormServerService
                ? FormsDesignerOptions.FormsServerUrl
                : "[CENTRAL] " + FormsDesignerOptions.FormsServerUrlCentral;

            _studioSandbox.SetStatusInfo(EStatusItem.UserSpecific, shortServerUrl, ImageCache.Get(StatusIconKey_SrvUrl),
                Properties.Resources.StatusServerUrlTT, true);
        }
    }

    internal static class DependencyPropertyExtensions
    {
        public static object GetDefaultValue(this System.Windows.DependencyProperty dp)
        {
            if (dp.DefaultMetadata != null)
                return dp.DefaultMetadata.DefaultValue;

            return null;
        }

        public static object GetDefaultValue(this System.Windows.DependencyProperty dp, System.Windows.DependencyObject o)
        {
            System.Windows.FrameworkElement el = o as System.Windows.FrameworkElement;
            if (el != null && el.Style != null)
            {
                System.Windows.Setter setter = el.Style.Setters.OfType<System.Windows.Setter>().FirstOrDefault(s => s.Property == dp);
                if (setter != null)
                    return setter.Value;
            }

            System.Windows.PropertyMetadata metadata = dp.GetMetadata(o);
            if (metadata == null)
                metadata = dp.DefaultMetadata;

            if (metadata != null)
                return metadata.DefaultValue;

            return null;
        }
    }
}
