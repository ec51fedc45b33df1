// Example host: does what Revit does for BelroVio here. It reads BelroVio.addin, loads the
// assembly it names, builds the sample model and runs the command class named on the command
// line, asking the class first whether it is available. Dialog choices and picks come from
// standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono RevitHost.exe <path to BelroVio.addin> <command class, e.g. BelroVio.ExportCmd>");
                return 2;
            }
            string addinPath = Path.GetFullPath(args[0]);
            string assemblyName = XDocument.Load(addinPath).Descendants("Assembly").First().Value;
            Assembly addin = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(addinPath), assemblyName));
            object command = Activator.CreateInstance(addin.GetType(args[1], true));

            string workFolder = Path.Combine(Path.GetTempPath(), "RevitHost");
            var application = new UIApplication(new UIDocument(SampleModel.Build(workFolder)));
            if (command is IExternalCommandAvailability availability && !availability.IsCommandAvailable(application, new CategorySet()))
            {
                Console.WriteLine("Result: the command is not available");
                return 1;
            }
            string message = string.Empty;
            Result result = ((IExternalCommand)command).Execute(new ExternalCommandData(application), ref message, new ElementSet());
            Console.WriteLine("Result: " + result + (string.IsNullOrEmpty(message) ? string.Empty : " (" + message + ")"));
            return result == Result.Failed ? 1 : 0;
        }
    }
}
