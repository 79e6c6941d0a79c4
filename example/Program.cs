/*
 * Calls CreateAppDomain on a new DynamicAssemblyLoader, then tries each argument as an assembly
 * name, printing where it loaded from or the exception message.
 */
using System;
using System.Reflection;
using sccmutilities;

namespace example
{
    class Program
    {
        static void Main(String[] args)
        {
            new DynamicAssemblyLoader().CreateAppDomain(null);
            foreach (String name in args)
            {
                try
                {
                    Console.WriteLine(name + ": " + Assembly.Load(name).Location);
                }
                catch (Exception e)
                {
                    Console.WriteLine(name + ": " + e.Message);
                }
            }
        }
    }
}
