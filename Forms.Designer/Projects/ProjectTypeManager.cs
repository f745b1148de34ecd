using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrerix.Studio.Core;
using System.Windows;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Properties;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Studio.Projects
{
	/// <summary>
	/// Project types Manager
	/// </summary>
	public static class ProjectTypeManager
	{
		/// <summary>
		/// Addin for localization Studio Designer custom items
		/// </summary>
		private static IProjectAddin _defaultAddin;
		/// <summary>
		/// Default project type
		/// </summary>
		private static ProjectType _defaultType;
		public static ProjectType DefaultType => _defaultType;

		/// <summary>
		/// Cache
		/// </summary>
		private static Dictionary<Guid, ProjectType> _projectTypes = new Dictionary<Guid,ProjectType>();
		/// <summary>
		/// Project files filter
		/// </summary>
		private static string _prjFilesFilter;
		public static string FilesFilter => _prjFilesFilter;
		/// <summary>
		/// Project documents filter
		/// </summary>
		private static Dictionary<ProjectType, string> _prjDocsFilters = new Dictionary<ProjectType, string>();

		/// <summary>
		/// Document type
		/// </summary>
		private static LocalizationDocumentType _localizeDocumentType = new LocalizationDocumentType();

        /// <summary>
        /// Document type
        /// </summary>
        public static LocalizationDocumentType LocalizeDocumentType => _localizeDocumentType;

        /// <summary>
        /// In static constructor.
        /// </summary>
        static ProjectTypeManager()
		{
            BuildFilesFilters();
            _defaultAddin = new XAML.Designer.XamlProjectAddin();
		}

		/// <summary>
		/// Builds all project files filters.
		/// </summary>
		private static void BuildFilesFilters()
		{
			var projFilterText = new StringBuilder();
			var projFilterExt = new StringBuilder();
            ProjectType project; DocumentType documentType;

            for (var i = 0; i < _projectTypes.Values.Count; i++)
			{
				if (i > 0)
				{
					projFilterText.Append("|");
					projFilterExt.Append(";");
				}
				project = _projectTypes.Values.ElementAt(i);

				projFilterText.Append(project.FileFilter);
				projFilterExt.AppendFormat("*.{0}", project.FileExtension);
			}
			if (projFilterExt.Length > 0)
			{
				_prjFilesFilter = $"All project files ({projFilterExt})|{projFilterExt}|{projFilterText}";
			}
			else
			{
				_prjFilesFilter = string.Empty;
			}

            // Fill docs
            foreach (var project1 in _projectTypes.Values)
			{
				projFilterText.Clear();
				projFilterExt.Clear();
				for (var i = 0; i < project1.DocumentTypes.Count; i++)
				{
					if (i > 0)
					{
						projFilterText.Append("|");
						projFilterExt.Append(";");
					}
					documentType = project1.DocumentTypes.Values.ElementAt(i);

					projFilterText.Append(documentType.FileFilter);
					projFilterExt.AppendFormat("*.{0}", documentType.FileExtension);
				}
				if (projFilterExt.Length > 0)
				{
					_prjDocsFilters[project1] = $"All project files ({projFilterExt})|{projFilterExt}|{projFilterText}";
				}
				else
				{
					_prjDocsFilters[project1] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Initializes object: add all available project types.
		/// </summary>
		/// <param name="sanbox">должен работать менеджер</param>
		public static void Initialize(IStudioSandbox sanbox)
		{
			_defaultAddin.Initialize(sanbox);
			Editors.DesignerToolsManager.LoadExtResources(_defaultAddin.Resources);
			Options.OptionsManager.RegisterOptions(_defaultAddin.Options);
			Set(_defaultAddin.ProjectTypes);
			_defaultType = XAML.Designer.Project.XamlProjectType.Instance;
            // Add LocalizeDocumentType
            ProjectType.AddKnownDocumentType(_localizeDocumentType);
		}



		/// <summary>
		/// Получить описатель типа проекта
		/// </summary>
		/// <param name="projectUid">идентификатор типа проекта</param>
		/// <returns>описатель</returns>
		public static ProjectType Get(Guid projectUid)
		{
			return _projectTypes.ContainsKey(projectUid) ? _projectTypes[projectUid] : null;
		}

		/// <summary>
		/// Установить описатель типа проекта
		/// </summary>
		/// <param name="projectUid">идентификатор любого типа</param>
		/// <param name="projectType">описатель типа</param>
		/// <param name="buildFilters">обновить ли фильтр после установки</param>
		public static void Set(Guid projectUid, ProjectType projectType, bool buildFilters)
		{
			if (projectUid == Guid.Empty) throw new ArgumentNullException("projectUid");
			if (_projectTypes.ContainsKey(projectUid))
			{
				_projectTypes[projectUid] = projectType;
			}
			else
			{
				_projectTypes.Add(projectUid, projectType);
			}
            Editors.DesignerToolsManager.Register(projectType);

            if (buildFilters) BuildFilesFilters();
		}

		/// <summary>
		/// Установить описатель(-и) типа(-ов) проекта
		/// </summary>
		public static void Set(Type[] projectTypes)
		{
			foreach (var projectType in projectTypes)
			{
				if (!(Activator.CreateInstance(projectType) is ProjectType prj))
					throw new ProjectException(
						string.Format(Resources.ErrBadProjectType, projectType, typeof (ProjectType)));
				Set(prj.Uid, prj, false);
			}
			BuildFilesFilters();
		}

		/// <summary>
		/// Удалить описатель типа
		/// </summary>
		/// <param name="projectUid">идентификатор типа</param>
		/// <returns>да/нет</returns>
		public static bool Remove(Guid projectUid)
		{
			if (_projectTypes.ContainsKey(projectUid))
			{
                Editors.DesignerToolsManager.Unregister(_projectTypes[projectUid]);
				_projectTypes.Remove(projectUid);
                BuildFilesFilters();
                return true;
			}
			return false;
		}

		/// <summary>
		/// Найти описатель по расширению.
		/// </summary>
		/// <param name="projExtension">Расширение (можно с точкой или без).</param>
		/// <returns>Описатель или null, если не найден.</returns>
		public static ProjectType FindByExtension(string projExtension)
		{
			projExtension = projExtension?.TrimStart('.');
			foreach (var projType in _projectTypes.Values)
			{
				if (string.Compare(projType.FileExtension, projExtension, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					return projType;
				}
			}
			return null;
		}

		/// <summary>
		/// Найти описатель по имени проекта
		/// </summary>
		/// <param name="projectName">имя проекта</param>
		/// <returns>Описатель или null, если не найден.</returns>
		public static ProjectType FindByName(string projectName)
		{
			foreach (var projType in _projectTypes.Values)
			{
				if (string.Compare(projType.Name, projectName, StringComparison.CurrentCultureIgnoreCase) == 0)
					return projType;
			}
			return null;
		}


		/// <summary>
		/// Gets the available project types.
		/// </summary>
		/// <value>The project types.</value>
		public static ProjectType[] ProjectTypes => _projectTypes.Values.ToArray();


		/// <summary>
		/// Gets the document files filter by project type
		/// </summary>
		/// <param name="projectType">The project type.</param>
		/// <returns></returns>
		public static string GetDocumentFilesFilter(ProjectType projectType)
		{
			return _prjDocsFilters.ContainsKey(projectType) ? _prjDocsFilters[projectType] : null;
		}

        /// <summary>
        /// Upgrade installed addins (for v1.1.6+)
        /// </summary>
        /// <param name="fullRebuild">Need fully rebuild Studio [DEPRECATED]</param>
        public static void UpgradeAddins(bool fullRebuild)
        {
            if (StudioConfig.IsClickOnceInstall)
            {
                var prevAppPath = StudioConfig.PreviousClickOnceVersionAppPath;
                if (!string.IsNullOrEmpty(prevAppPath))
                {
                    _defaultAddin.Upgrade(prevAppPath);
                }
                else
                {
                    var manager = new PluginsManager();
                    manager.CopyAll();
                }
            }
            else
            {
                var manager = new PluginsManager(PluginsManager.PluginsPathV92, PluginsManager.PluginsPathLocal);
                manager.CopyAll();
            }
        }
	}
}
