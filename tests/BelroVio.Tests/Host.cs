/*
 * Helpers the tests share. They give each test a fresh temporary folder, write or remove the ini
 * beside the add-in assembly, and read JSON entries from the exported zip. Run executes a command
 * the way the example host would: it swaps the console's input and output, calls Execute, and
 * returns everything the command's dialogs printed.
 */
using System;
using System.IO;
using System.IO.Compression;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;

namespace BelroVio.Tests
{
    /// <summary>Runs a command as the example host does, with the dialogs' input given and their output caught.</summary>
    static class Host
    {
        /// <summary>
        /// The ini sits in the folder of the assembly holding ExportCmd, which is the file
        /// ConfigString.InitConfig reads.
        /// </summary>
        public static string IniPath => Path.Combine(Path.GetDirectoryName(typeof(ExportCmd).Assembly.Location), "BelroVio.ini");

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BelroVioTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes BelroVio.ini beside BelroVio.dll, or removes it when jsonFilePath is null.</summary>
        public static void WriteIni(string jsonFilePath, string materialPath = "/nonexistent")
        {
            // File.Delete does not throw when the file is absent, so the ini is always removed
            // first and rewritten only when a path is given.
            File.Delete(IniPath);
            if (jsonFilePath != null)
                File.WriteAllText(IniPath, $"[UserData]\nJsonFilePath={jsonFilePath}\n[SystemData]\nFamilyParaPrelude=Type-\nAutodeskMaterialPath={materialPath}\n");
        }

        public static JObject ReadEntry(ZipArchive zip, string name)
        {
            // GetEntry returns null for a missing entry, so a missing file fails the test with a
            // NullReferenceException here.
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
                return JObject.Parse(reader.ReadToEnd());
        }

        public static string Run(IExternalCommand command, Document doc, string input, out Result result)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            // After the given text the reader returns null, so any further dialog closes and any
            // further pick cancels.
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                string message = string.Empty;
                // A fresh UIApplication around the document is built for every run, so selections
                // and dialogs start from nothing each time.
                result = command.Execute(new ExternalCommandData(new UIApplication(new UIDocument(doc))), ref message, new ElementSet());
            }
            finally
            {
                // The console is restored even when Execute throws; the exception then propagates
                // and the captured text is lost.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }
    }
}
