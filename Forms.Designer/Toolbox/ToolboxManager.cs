/*
 * Keeps one ToolboxCache per document type id and routes toolbox lookups to it. Initialize must
 * run first: it clears the toolbox control, has the toolbox add-in produce definitions per
 * document type and caches them. ShowGroups and PrepareToolsFor set the current document type.
 * Lookups given a null id, or taking none, use that current type, and answer null or a shared
 * empty array when no cache matches.
 */
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Toolbox;
using System;
using System.Collections.Generic;
using Calrerix.Studio.Core.XmlSchema;
using System.Reflection;
using System.Windows.Resources;
using Calrerix.Studio.Projects;

namespace Calrerix.Studio.Toolbox
{
	static class ToolboxManager
	{
		static readonly EditableProperty[]	EmptyEditableProperties = new EditableProperty[0];
		static readonly PropertyInfo[]		EmptyLocalizableProperties = new PropertyInfo[0];

		static ToolboxControl				_theToolbox;
		/// <summary>
		/// Filled only by Initialize; a document type id seen again merges into its existing cache.
		/// </summary>
		static Dictionary<Guid, ToolboxCache> _cacheGroups = new Dictionary<Guid, ToolboxCache>();
		/// <summary>
		/// Null until PrepareToolsFor or ShowGroups runs; while null, lookups without an explicit
		/// id find no cache.
		/// </summary>
		static Guid? _uidCurrentToolboxDocType;
		//--------------------------

		public static void Initialize(IStudioSandbox sandBox, ToolboxControl toolbox)
		{
			_theToolbox = toolbox;
			_theToolbox.Clear();
			XAML.Designer.Toolbox.ToolboxAddin toolboxAddin = new XAML.Designer.Toolbox.ToolboxAddin();
			// The add-in gets the sandbox before it is asked for toolbox definitions.
			toolboxAddin.Initialize(sandBox);

			CacheToolboxGroups(toolboxAddin.GetToolboxInfos());
		}

		internal static void PrepareToolsFor(DocumentType documentType)
		{
			_uidCurrentToolboxDocType = documentType.Uid;
		}
		//--------------------------

		public static void ShowGroups(Guid? documentUid)
		{
			// Sets the current type before anything else, so later lookups follow it even when the
			// control is missing or the id has no cache; in that last case the control is cleared
			// and stays empty.
			_uidCurrentToolboxDocType = documentUid;
			if (_theToolbox != null)
			{
				_theToolbox.Clear();
				ToolboxCache cache;
				if (documentUid.HasValue && _cacheGroups.TryGetValue(documentUid.Value, out cache))
					_theToolbox.AddGroups(cache.Groups);
			}
 		}
		//--------------------------

		public static bool IsLocalizable(Guid? uidDocType, Type forType)
		{
			if (uidDocType == null)
				uidDocType = _uidCurrentToolboxDocType;

			ToolboxCache cache;
			// False when no id is known, no cache exists for it, or the type was not marked
			// localizable there.
			return (uidDocType != null && _cacheGroups.TryGetValue(uidDocType.Value, out cache) && cache.IsLocalizable(forType));
		}
		//--------------------------

		public static EditableProperty[] GetEditableProperties(Guid? uidDocType, Type forType)
		{
			if (uidDocType == null)
				uidDocType = _uidCurrentToolboxDocType;

			ToolboxCache cache;
			if (uidDocType != null && _cacheGroups.TryGetValue(uidDocType.Value, out cache))
			{
				EditableProperty[] res = cache.GetEditableProperties(forType);
				if (res != null) return res;
			}
			// Never returns null: a missing cache or a type with no cached entry or cached
			// ancestor yields the shared empty array.
			return EmptyEditableProperties;
		}
		//--------------------------

		public static PropertyInfo[] GetLocalizableProperties(Guid? uidDocType, Type forType)
		{
			if (uidDocType == null)
				uidDocType = _uidCurrentToolboxDocType;

			ToolboxCache cache;
			if (uidDocType != null && _cacheGroups.TryGetValue(uidDocType.Value, out cache))
			{
				PropertyInfo[] res = cache.GetLocalizableProperties(forType);
				if (res != null) return res;
			}
			// Like GetEditableProperties, an unknown document type gives the shared empty array
			// instead of null.
			return EmptyLocalizableProperties;
		}
		//--------------------------

		public static ToolboxItem GetItem(Type forType)
		{
			ToolboxCache cache;
			if (_uidCurrentToolboxDocType != null && _cacheGroups.TryGetValue(_uidCurrentToolboxDocType.Value, out cache))
				return cache.GetItem(forType);
			return null;
		}

		public static SourceMappingBase[] GetSourceMapping(Type forType)
		{
			ToolboxCache cache;
			if (_uidCurrentToolboxDocType != null && _cacheGroups.TryGetValue(_uidCurrentToolboxDocType.Value, out cache))
				return cache.GetSourceMapping(forType);
			return null;
		}

		public static Type GetConfiguringObjectType(Type configuredType)
		{
			// Checked before the cache lookup, so a null type throws even when no document type is
			// current.
			if (configuredType == null)
				throw new ArgumentNullException("configuredType");

			ToolboxCache cache;
			// Unlike the Guid overload, this one uses only the current document type.
			if (_uidCurrentToolboxDocType != null && _cacheGroups.TryGetValue(_uidCurrentToolboxDocType.Value, out cache))
				return cache.GetConfiguringObjectType(configuredType);
			return null;
		}
		//--------------------------

		public static Type GetConfiguringObjectType(Guid uidDocType, Type configuredType)
		{
			if (configuredType == null)
				throw new ArgumentNullException("configuredType");

			ToolboxCache cache;
			if (_cacheGroups.TryGetValue(uidDocType, out cache))
				return cache.GetConfiguringObjectType(configuredType);
			return null;
		}
		//--------------------------

		static void CacheToolboxGroups(ToolboxDefinitionRelations tools)
		{
			foreach (var pair in tools)
			{
				ToolboxCache cache;
				if (!_cacheGroups.TryGetValue(pair.Key, out cache))
				{
					cache = new ToolboxCache();
					_cacheGroups[pair.Key] = cache;
				}
				// A repeated key merges: the cache's dictionaries gain entries, while its Groups
				// is replaced by the latest definitions.
				cache.CacheToolboxes(pair.Value);
			}
		}
	}
}
