/*
 * A library file to upload to the form server as a runtime library. Name is the file name relative
 * to the folder the library was picked from: "X.dll" for the library itself and "de\X.resources.dll"
 * for a satellite assembly in a culture sub-folder. Size and Result are filled while uploading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Calrerix.XAML.Designer.Data
{
	public class AssemblyItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Result of uploading the library.
		/// </summary>
		public class UploadResult : global::Calrerix.XAML.Designer.Data.UploadResult
		{
		}

		/// <summary>
		/// Folder the Name is relative to; null for a list row that is no file (a status line).
		/// </summary>
		private string _folder;
		private string _name;
		private UploadResult _result;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// File name relative to the folder of the picked library.
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				if (_name != value)
				{
					_name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		/// <summary>
		/// File size in bytes.
		/// </summary>
		public long Size { get; set; }

		public UploadResult Result
		{
			get => _result;
			set
			{
				if (_result != value)
				{
					_result = value;
					OnPropertyChanged(nameof(Result));
				}
			}
		}

		/// <summary>
		/// Creates an item for a library file, or returns null when the file is not a .NET assembly.
		/// </summary>
		/// <param name="fileName">Full path of the file.</param>
		public static AssemblyItem FromFileName(string fileName)
		{
			try
			{
				AssemblyName.GetAssemblyName(fileName);
			}
			catch (BadImageFormatException)
			{
				return null;
			}

			return new AssemblyItem
			{
				_folder = Path.GetDirectoryName(fileName),
				_name = Path.GetFileName(fileName)
			};
		}

		/// <summary>
		/// Finds the satellite assemblies of this library: "&lt;culture&gt;\&lt;name&gt;.resources.dll" in the
		/// sub-folders of its folder.
		/// </summary>
		/// <returns>The satellites found, in folder order; empty when there is none.</returns>
		public IList<AssemblyItem> FindSatteliteLibs()
		{
			var result = new List<AssemblyItem>();
			string satelliteName = Path.GetFileNameWithoutExtension(_name) + ".resources.dll";

			foreach (string dir in Directory.GetDirectories(_folder))
			{
				if (File.Exists(Path.Combine(dir, satelliteName)))
				{
					result.Add(new AssemblyItem
					{
						_folder = _folder,
						_name = Path.Combine(Path.GetFileName(dir), satelliteName)
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the full path of the file.
		/// </summary>
		public string GetFullPath()
		{
			return Path.Combine(_folder, _name);
		}

		public override string ToString()
		{
			return Name;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
