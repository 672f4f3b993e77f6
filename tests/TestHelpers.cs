using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

//Tests share the console, the registry and TWAMPController's static lists: run them one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SIMET2.Tests
{
    static class TestHelpers
    {
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        //Creates an HKLM key; the returned action deletes what was created
        public static Action CreateKey(string path, out RegistryKey key)
        {
            string[] parts = path.Split('\\');
            int existing = Enumerable.Range(0, parts.Length + 1).Last(n => n == 0 || Registry.LocalMachine.OpenSubKey(string.Join("\\", parts.Take(n))) != null);
            Assert.True(existing < parts.Length, "key already exists: " + path);
            key = Registry.LocalMachine.CreateSubKey(path);
            string created = string.Join("\\", parts.Take(existing + 1));
            return () => Registry.LocalMachine.DeleteSubKeyTree(created);
        }
    }
}
