using System;
using System.Collections.Generic;
using System.Linq;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Loads assemblies for reflection only, each into a named AppDomain of its own through an
  /// <see cref="AssemblyReflectionProxy"/>, so they can be inspected and then unloaded again.
  /// </summary>
  public class AssemblyReflectionManager : IDisposable
  {
    private readonly Dictionary<string, AppDomain> domains = new Dictionary<string, AppDomain>();
    private readonly Dictionary<string, AppDomain> assemblyDomains = new Dictionary<string, AppDomain>();
    private readonly Dictionary<string, AssemblyReflectionProxy> proxies = new Dictionary<string, AssemblyReflectionProxy>();

    /// <summary>
    /// Loads the assembly into the named domain, creating the domain when needed.
    /// </summary>
    /// <returns>False when the assembly is already loaded or cannot be loaded.</returns>
    public bool LoadAssembly(string assemblyPath, string domainName)
    {
      if (this.proxies.ContainsKey(assemblyPath))
        return false;

      AppDomain domain;
      if (!this.domains.TryGetValue(domainName, out domain))
      {
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
        domain = AppDomain.CreateDomain(domainName, AppDomain.CurrentDomain.Evidence, setup);
        this.domains.Add(domainName, domain);
      }

      try
      {
        var proxy = (AssemblyReflectionProxy)domain.CreateInstanceAndUnwrap(typeof(AssemblyReflectionProxy).Assembly.FullName, typeof(AssemblyReflectionProxy).FullName);
        proxy.LoadAssembly(assemblyPath);
        this.proxies.Add(assemblyPath, proxy);
        this.assemblyDomains.Add(assemblyPath, domain);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Runs func on the assembly inside its domain; func and its result must cross domains.
    /// </summary>
    public TResult Reflect<TResult>(string assemblyPath, Func<System.Reflection.Assembly, TResult> func)
    {
      AssemblyReflectionProxy proxy;
      if (!this.proxies.TryGetValue(assemblyPath, out proxy))
        return default(TResult);
      return proxy.Reflect(func);
    }

    /// <summary>
    /// Unloads the domain that holds the assembly.
    /// </summary>
    public bool UnloadAssembly(string assemblyPath)
    {
      AppDomain domain;
      if (!this.assemblyDomains.TryGetValue(assemblyPath, out domain))
        return false;
      var domainName = this.domains.First(d => d.Value == domain).Key;
      return this.UnloadDomain(domainName);
    }

    /// <summary>
    /// Unloads the named domain and forgets the assemblies it held.
    /// </summary>
    public bool UnloadDomain(string domainName)
    {
      AppDomain domain;
      if (!this.domains.TryGetValue(domainName, out domain))
        return false;

      foreach (var assemblyPath in this.assemblyDomains.Where(a => a.Value == domain).Select(a => a.Key).ToList())
      {
        this.assemblyDomains.Remove(assemblyPath);
        this.proxies.Remove(assemblyPath);
      }

      this.domains.Remove(domainName);
      AppDomain.Unload(domain);
      return true;
    }

    /// <summary>
    /// Unloads every domain still loaded.
    /// </summary>
    public void Dispose()
    {
      foreach (var domainName in this.domains.Keys.ToList())
        this.UnloadDomain(domainName);
    }
  }
}
