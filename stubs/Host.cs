// Stand-in for the host program (the CAD system MicroStation), only what it does for IMBO: opens an
// empty design file, loads the add-in, reads its key-in table, runs the key-ins typed on standard input
// and prints the elements that each one added to the active model.
// Usage: Host.exe DESIGN_FILE [ADD_IN_DLL]; the add-in is IMBO.dll beside Host.exe by default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.DgnPlatformNET.Elements;

namespace Bentley.MstnPlatformNET
{
    public static class Host
    {
        /// <summary>Key-in, such as "IMBO IMPORT", and its handler.</summary>
        private static Dictionary<string, MethodInfo> keyins;

        [STAThread]
        public static void Main(string[] args)
        {
            Session.Instance = new Session(Path.GetFullPath(args.Length > 0 ? args[0] : "design.dgn"));
            Load(Assembly.LoadFrom(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IMBO.dll")));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                List<Element> elements = Session.Instance.GetActiveDgnModel().Elements;
                int before = elements.Count;
                Keyin(line);
                foreach (Element element in elements.Skip(before))
                    Console.WriteLine(element);
            }
        }

        /// <summary>Creates the add-in through its private (IntPtr) constructor, runs it and reads its key-in table.</summary>
        public static void Load(Assembly addInAssembly)
        {
            Type type = addInAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(AddIn)));
            AddIn addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            addIn.Start(new string[0]);

            string keyinTree = type.GetCustomAttribute<AddInAttribute>().KeyinTree;
            XDocument table = XDocument.Load(addInAssembly.GetManifestResourceStream(keyinTree));
            keyins = new Dictionary<string, MethodInfo>();
            foreach (XElement handler in table.Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
            {
                string function = (string)handler.Attribute("Function");
                int dot = function.LastIndexOf('.');
                keyins[(string)handler.Attribute("Keyin")] = addInAssembly.GetType(function.Substring(0, dot)).GetMethod(function.Substring(dot + 1));
            }
        }

        /// <summary>Calls the handler of the key-in that the line starts with, with the rest of the line.</summary>
        public static void Keyin(string line)
        {
            line = line.Trim();
            foreach (KeyValuePair<string, MethodInfo> keyin in keyins)
            {
                if (line.Equals(keyin.Key, StringComparison.OrdinalIgnoreCase) || line.StartsWith(keyin.Key + " ", StringComparison.OrdinalIgnoreCase))
                {
                    keyin.Value.Invoke(null, new object[] { line.Substring(keyin.Key.Length).Trim() });
                    return;
                }
            }
            Console.WriteLine("Unknown key-in: " + line);
        }
    }
}
