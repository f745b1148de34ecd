/*
 * Loads an assembly embedded as a manifest resource of the running assembly straight into memory,
 * either up front through LoadNugetExe or on demand from a resolve event handler when the runtime
 * cannot find a referenced assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Updater
{
  class AssemblyResolver
  {
    public static Assembly AssemblyResolveHandler(
object sender, ResolveEventArgs args)
    {
      // The resource is read and loaded afresh on every resolve request; nothing is cached between
      // calls.
      Stream stream = Assembly.GetExecutingAssembly()
.GetManifestResourceStream("Calrerix.Updater.lib.nuget.exe");

      using (MemoryStream ms = new MemoryStream())
      {
        byte[] buffer = new byte[16384];
        int bytesRead;

        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          ms.Write(buffer, 0, bytesRead);
        }

        Assembly assemblyInMemory = Assembly.Load(ms.ToArray());

        // Only an exact full-name match is returned; any other request gets null, so the runtime
        // treats it as unresolved.
        if (assemblyInMemory.FullName == args.Name)
        {
          return assemblyInMemory;
        }
      }

      return null;
    }


    internal static void LoadNugetExe()
    {
      Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calrerix.Updater.lib.nuget.exe");
      byte[] data = new byte[stream.Length];
      stream.Read(data, 0, data.Length);
      Assembly.Load(data);
    }
  }
}
