/*
 * Tests DynamicAssemblyLoader against a fake console install. InstallConsole writes empty
 * assemblies into a fresh bin folder and records the folder's parent under one setup registry key.
 * Each test then calls CreateAppDomain and expects Assembly.Load to find those names in that bin.
 * The static constructor runs before any test touches the registry, so every write lands in a
 * private store.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;

namespace sccmutilities.tests
{
    public class DynamicAssemblyLoaderTests
    {
        /// <summary>
        /// The primary key comes first; indexes 1 to 3 are the fallbacks exercised by
        /// FallsBackToTheOtherSetupKeys.
        /// </summary>
        static readonly String[] SetupKeys =
        {
            @"SOFTWARE\Microsoft\ConfigMgr10\Setup",
            @"SOFTWARE\Wow6432Node\Microsoft\ConfigMgr10\setup",
            @"SOFTWARE\Microsoft\ConfigMgr\Setup",
            @"SOFTWARE\Wow6432Node\Microsoft\ConfigMgr\setup"
        };

        static DynamicAssemblyLoaderTests()
        {
            // Gives Mono a throwaway registry folder for each run, so LocalMachine writes don't
            // persist.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        static String InstallConsole(String setupKey, params String[] files)
        {
            String console = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            String bin = Directory.CreateDirectory(Path.Combine(console, "bin")).FullName;
            foreach (String file in files)
            {
                AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(Path.GetFileNameWithoutExtension(file)), AssemblyBuilderAccess.Save, bin);
                builder.DefineDynamicModule(file, file);
                builder.Save(file);
            }
            // Removes every setup key so that only setupKey points at this install, not a key left
            // by an earlier test.
            foreach (String key in SetupKeys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            Registry.LocalMachine.CreateSubKey(setupKey).SetValue("UI Installation Directory", console);
            return bin;
        }

        [Fact]
        public void ResolvesConsoleAssembliesFromItsBinFolder()
        {
            String bin = InstallConsole(SetupKeys[0], "AdminUI.WqlQueryEngine.dll", "Microsoft.ConfigurationManagement.exe");
            Assert.True(new DynamicAssemblyLoader().CreateAppDomain(null));
            Assert.Equal(Path.Combine(bin, "AdminUI.WqlQueryEngine.dll"), Assembly.Load("AdminUI.WqlQueryEngine").Location);
            Assert.Equal(Path.Combine(bin, "Microsoft.ConfigurationManagement.exe"), Assembly.Load("Microsoft.ConfigurationManagement").Location);
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("AdminUI.NotInstalled"));
            // With the directory value gone, CreateAppDomain is still expected to return true.
            Registry.LocalMachine.CreateSubKey(SetupKeys[0]).DeleteValue("UI Installation Directory");
            Assert.True(new DynamicAssemblyLoader().CreateAppDomain(null));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void FallsBackToTheOtherSetupKeys(int key)
        {
            // Each case uses its own assembly name so that a load can't be satisfied by an
            // assembly from another case's folder.
            String name = "AdminUI.Fallback" + key;
            String bin = InstallConsole(SetupKeys[key], name + ".dll");
            Assert.True(new DynamicAssemblyLoader().CreateAppDomain(null));
            Assert.Equal(Path.Combine(bin, name + ".dll"), Assembly.Load(name).Location);
        }
    }
}
