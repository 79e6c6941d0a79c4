/*
 * Lets the process load Configuration Manager console assemblies from the console's install
 * folder. CreateAppDomain reads that folder from the first of four registry keys that opens,
 * creates a named application domain, then attaches CurrentDomain_AssemblyResolve to the current
 * domain. When a load fails, that handler tries the folder's bin subfolder, so CreateAppDomain
 * must run before such loads.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace sccmutilities
{
    public class DynamicAssemblyLoader
    {
        AppDomain LocalAppDomain;
        String SCCMInstallPath;

        public DynamicAssemblyLoader()
        {

        }

        public bool CreateAppDomain(String appDomain)
        {
            // Keys are tried in order: ConfigMgr10, its Wow6432Node copy, ConfigMgr, then its
            // Wow6432Node copy. The first key that opens wins even if it lacks the value, which
            // leaves SCCMInstallPath null.
            RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr10\Setup");
            if (RegKey != null)
            {
                SCCMInstallPath = RegKey.GetValue("UI Installation Directory")?.ToString();
            }
            else
            {
              RegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\ConfigMgr10\setup");
              if (RegKey != null)
                {
                    SCCMInstallPath = RegKey.GetValue("UI Installation Directory")?.ToString();
                }

                else
                {
                    RegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr\Setup");
                    if (RegKey != null)
                    {
                        SCCMInstallPath = RegKey.GetValue("UI Installation Directory")?.ToString();
                    }
                    else
                    {
                        RegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\ConfigMgr\setup");
                        if (RegKey != null)
                        {
                            SCCMInstallPath = RegKey.GetValue("UI Installation Directory")?.ToString();
                        }
                    }
                }
            }
            
            
            if (String.IsNullOrEmpty(appDomain))
            {
                // A null or empty name is replaced by "SCCM2012" plus the hex hash of a new GUID
                // string.
                appDomain = "SCCM2012" + Guid.NewGuid().ToString().GetHashCode().ToString("x");
            }

            AppDomainSetup PSAppDomainSetup = new AppDomainSetup();
            PSAppDomainSetup.ApplicationName = appDomain;
            PSAppDomainSetup.ApplicationBase = Environment.CurrentDirectory;

            LocalAppDomain = AppDomain.CreateDomain(appDomain, null, PSAppDomainSetup);

            // Each call adds another subscription.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            return true;
        }

        public Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            Assembly myAssemblyobject = null;
            try {
                String path = string.Empty;
                // The simple name is the text before the first comma.
                String[] assemblyName = args.Name.Split(',');
                // This one name resolves to an .exe in bin; every other name resolves to a .dll.
                if (assemblyName[0].Trim().Equals("Microsoft.ConfigurationManagement", StringComparison.InvariantCultureIgnoreCase))
                {
                    path = Path.Combine(Path.Combine(SCCMInstallPath, "bin"), assemblyName[0].Trim() + ".exe");
                }
                else
                {
                    path = Path.Combine(Path.Combine(SCCMInstallPath, "bin"), assemblyName[0].Trim() + ".dll");
                }
                // A null install path or a missing file throws here and ends in a null return.
                myAssemblyobject = Assembly.LoadFrom(path);
            }
            catch { }
            return myAssemblyobject;
        }
    }
}
