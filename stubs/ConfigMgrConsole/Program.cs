// Stand-in for the Configuration Manager console, which installs only on Windows: its bin/ is laid out
// like the console's, and run once it records its folder as setup does.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace ConfigMgrConsole
{
    class Program
    {
        static void Main()
        {
            String installPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\ConfigMgr10\Setup").SetValue("UI Installation Directory", installPath);
        }
    }
}
