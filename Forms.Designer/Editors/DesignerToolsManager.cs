/*
 * Tracks toolbars by document type and by toolbar Uid in two static dictionaries, and shows or
 * hides them in one tray. Initialize must supply the tray and a basic toolbar before ShowTools is
 * used. Register and Unregister add or drop the toolbars of all document types in a project type.
 * A toolbar joins the tray the first time it is shown, and after that only its visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;

using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Properties;

namespace Calrerix.Studio.Editors {

    /// <summary>Manages toolbars displayed on active designer</summary>
    public class DesignerToolsManager {
        /// <summary>
        /// Keyed by document type Uid; registering a type with the same Uid again replaces its
        /// array.
        /// </summary>
        private static readonly Dictionary<Guid, ToolBar[]> _docTypeTools = new Dictionary<Guid, ToolBar[]>();
        /// <summary>
        /// Keyed by the toolbar's Uid string, so of two toolbars sharing a Uid only the one
        /// registered last is kept.
        /// </summary>
        private static readonly Dictionary<string, ToolBar> _allTools = new Dictionary<string, ToolBar>();
        private static ToolBarTray _toolsTray;
        private static ToolBar _basicTools;

        public static ToolBar[] Tools {
            get {
                var list = new List<ToolBar>();
                list.Add(_basicTools);
                foreach (var tools in _docTypeTools.Values)
                    foreach (var tool in tools) {
                        // The basic toolbar comes first; Contains keeps a toolbar shared by
                        // several document types to a single entry.
                        if (!list.Contains(tool))
                            list.Add(tool);
                    }
                return list.ToArray();
            }
        }

        /// <summary>Initializes the toolbars manager for designer tools tray control and basic toolbar</summary>
        public static void Initialize(ToolBarTray toolsTray, ToolBar basicToolBar) {
            if (toolsTray == null)
                throw new ArgumentNullException("toolsTray");
            if (basicToolBar == null)
                throw new ArgumentNullException("basicToolBar");
            _toolsTray = toolsTray;
            _basicTools = basicToolBar;
        }

        /// <summary>Registers all tools in specified project type</summary>
        public static void Register(ProjectType projectType) {
            if (projectType == null)
                throw new ArgumentNullException("projectType");
            foreach (DocumentType docType in projectType.DocumentTypes.Values)
                if (docType.Tools != null) {
                    _docTypeTools[docType.Uid] = docType.Tools;
                    foreach (ToolBar toolBar in _docTypeTools[docType.Uid])
                        _allTools[toolBar.Uid] = toolBar;
                }
        }

        /// <summary>Unregisters all tools defined in specified project type</summary>
        public static void Unregister(ProjectType projectType) {
            if (projectType != null)
                foreach (DocumentType docType in projectType.DocumentTypes.Values)
                    if (_docTypeTools.ContainsKey(docType.Uid)) {
                        // Both maps are cleared for this type, but toolbars already added to the
                        // tray stay there.
                        foreach (ToolBar toolBar in _docTypeTools[docType.Uid])
                            _allTools.Remove(toolBar.Uid);
                        _docTypeTools[docType.Uid] = null;
                        _docTypeTools.Remove(docType.Uid);
                    }
        }

        /// <summary>Gets toolbars for specified document type</summary>
        public static ToolBar[] GetTools(Guid uidDocType) {
            if (_docTypeTools.ContainsKey(uidDocType))
                return _docTypeTools[uidDocType];
            // Null, not an empty array, marks an unknown or tool-less document type, so callers
            // must check for it.
            return null;
        }

        /// <summary>Gets the specified toolbar</summary>
        public static ToolBar GetTools(string toolbarUid) {
            if (!_allTools.ContainsKey(toolbarUid))
                return null;
            return _allTools[toolbarUid];
        }

        /// <summary>Shows/hide all toolbars of project type</summary>
        public static void ShowTools(Guid uidDocType, bool show) {
            // Throws until Initialize has supplied the tray.
            if (_toolsTray == null)
                throw new GeneralException(Resources.ErrToolsManagerNotInited);
            var newVisibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (_docTypeTools.ContainsKey(uidDocType))
                foreach (ToolBar tools in _docTypeTools[uidDocType]) {
                    if (!_toolsTray.ToolBars.Contains(tools)) {
                        // A toolbar added for the first time gets BandIndex equal to the current
                        // tray count, for example 2 when two toolbars are already there, which
                        // orders it after them.
                        tools.BandIndex = _toolsTray.ToolBars.Count;
                        _toolsTray.ToolBars.Add(tools);
                    }
                    // Hiding collapses the toolbar rather than removing it, so it keeps its place
                    // in the tray for the next show.
                    tools.Visibility = newVisibility;
                }
        }

        public static void ShowToolbar(ToolBar toolBar, bool show) {
            // Unlike ShowTools, a toolbar added here keeps whatever BandIndex it already had.
            if (!_toolsTray.ToolBars.Contains(toolBar))
                _toolsTray.ToolBars.Add(toolBar);
            toolBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Loads external resources</summary>
        public static void LoadExtResources(ResourceDictionary[] resources) {
            var appRes = Application.Current.Resources;
            foreach (ResourceDictionary resDict in resources)
                if (!appRes.MergedDictionaries.Contains(resDict))
                    appRes.MergedDictionaries.Add(resDict);
                else
                    Trace.WriteLine(string.Format("ResourceDictionary already merged (Source: '{0}')...", resDict.Source));
        }
    }
}
