/*
 * Project add-in contract exposing its project types, resource dictionaries and options;
 * Initialize takes the sandbox and Upgrade a source folder.
 */
using System;
using Calrerix.Studio.Core.Options;
using System.Windows;

namespace Calrerix.Studio.Core.Project
{
	public interface IProjectAddin
	{
		Type[] ProjectTypes { get; }

		ResourceDictionary[] Resources { get; }

		OptionsInfoBase Options { get;}

		void Initialize(IStudioSandbox sandbox);
		void Upgrade(string sourceFolder);
	}
}
