/*
 * Loads an assembly into the current application domain's reflection-only context and runs a
 * caller-supplied function against it. While that function runs, the assembly's dependencies are
 * resolved from the assembly's own folder. Deriving from MarshalByRefObject lets another domain
 * call it through a proxy. LoadAssembly must run before Reflect, because Reflect reads the path
 * that LoadAssembly stores.
 */
using System;
using System.IO;
using System.Linq;

namespace FenlaVio.ProjectCost.UserImport
{
  public class AssemblyReflectionProxy : MarshalByRefObject
  {
    private string assemblyPath;

    public void LoadAssembly(string assemblyPath)
    {
      try
      {
        // The path is kept even when the file is not found. Reflect then finds no match and passes
        // null to the function.
        this.assemblyPath = assemblyPath;
        System.Reflection.Assembly.ReflectionOnlyLoadFrom(assemblyPath);
      }
      catch (FileNotFoundException)
      {
      }
    }

    public TResult Reflect<TResult>(Func<System.Reflection.Assembly, TResult> func)
    {
      var directory = new FileInfo(this.assemblyPath).Directory;
      // The resolver is attached only while the function runs and is detached in the finally
      // block, so later resolves never search this folder.
      ResolveEventHandler resolveEventHandler = (s, e) => OnReflectionOnlyResolve(e, directory);
      AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += resolveEventHandler;
      try
      {
        // Matching uses an exact ordinal comparison of Location, so the same file given by a
        // differently written path is not found.
        var value = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(a => a.Location.CompareTo(this.assemblyPath) == 0);
        return func(value);
      }
      finally
      {
        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= resolveEventHandler;
      }
    }

    private System.Reflection.Assembly OnReflectionOnlyResolve(ResolveEventArgs args, DirectoryInfo directory)
    {
      var loadedAssembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(asm => string.Equals(asm.FullName, args.Name, StringComparison.OrdinalIgnoreCase));
      if (loadedAssembly != null)
      {
        return loadedAssembly;
      }

      var assemblyName = new System.Reflection.AssemblyName(args.Name);
      // Looks for a dependency as Name.dll in the same folder and falls back to loading by its
      // full name.
      var dependentAssemblyFilename = Path.Combine(directory.FullName, assemblyName.Name + ".dll");
      if (File.Exists(dependentAssemblyFilename))
      {
        return System.Reflection.Assembly.ReflectionOnlyLoadFrom(dependentAssemblyFilename);
      }
      return System.Reflection.Assembly.ReflectionOnlyLoad(args.Name);
    }
  }
}
