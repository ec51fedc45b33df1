/*
 * Runs each ribbon command and DWG2SVG on the example host's sample model through Host.Run, then
 * reads the zip or JSON it writes and checks what landed there. Dialog answers are given as
 * scripted console input. Empty input closes a dialog or cancels a pick, and a number picks that
 * command link or element id. Tests share the ini file beside the assembly and the static
 * ConfigString state, so a test that needs the ini writes it itself before building the model and
 * running. Dispose removes the ini again after each test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RevitHost;
using Xunit;

namespace BelroVio.Tests
{
    /// <summary>Each ribbon command and the manifest's DWG2SVG, run on the example host's model.</summary>
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test and disposes it afterwards, so every test ends
        /// with BelroVio.ini deleted whether it passed or failed.
        /// </summary>
        public void Dispose() => Host.WriteIni(null);

        [Fact]
        public void ExportZipsTheViewItsLinksRoomsPipesMaterialsTextureAndPlanView()
        {
            string folder = Host.NewFolder();
            string output = Path.Combine(folder, "out");
            Host.WriteIni(output);
            Document doc = SampleModel.Build(folder);
            // The sample model's own active view passes the availability check; the next test
            // shows that switching to a plan view fails it.
            Assert.True(new ExportCmd().IsCommandAvailable(new UIApplication(new UIDocument(doc)), new CategorySet()));

            // With the ini in place no dialog needs an answer. The empty input would only close a
            // dialog, so the run is expected to go straight through.
            Host.Run(new ExportCmd(), doc, "", out Result result);

            Assert.Equal(Result.Succeeded, result);
            // A successful export leaves no temporary output folder behind.
            Assert.False(Directory.Exists(ConfigString.TmpOutputDir));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(output, "SampleHouse.zip")))
            {
                Assert.NotNull(zip.GetEntry("Texture/0.png"));
                var components = Host.ReadEntry(zip, "components/components-1.json")["components"].ToDictionary(c => (string)c["name"]);
                // The keys are compared as a sequence, so this also pins the order components are
                // written in; ToDictionary would throw if two components shared a name.
                Assert.Equal(new[] { "Basic Wall", "Table", "Slab", "Living 1", "Pipe" }, components.Keys);
                // A linked element's id is the link instance id, an underscore and its own id (see
                // the linked-id rule in RulesTests), so the slab is element 1 inside link 8.
                Assert.Equal("8_1", (string)components["Slab"]["id"]);
                Assert.Equal("OST_PipeCurves", (string)components["Pipe"]["BuildInCategory"]);
                // Items 12 to 14 of the column-by-column matrix are the translation: 3048 and 1524
                // are 10 and 5 times 304.8, the millimetres per foot.
                Assert.Equal(new[] { 3048.0, 1524.0, 0.0 }, components["Table"]["matrix"].Skip(12).Take(3).Select(v => (double)v));
                Assert.Null(components["Basic Wall"]["attribute"][ConfigString.ElementSolnoTecGroup]);
                Assert.Equal("exterior", (string)components["Basic Wall"]["attribute"]["PG_IDENTITY_DATA"]["Comments"]);
                // The "Type-" prefix on type parameter groups comes from FamilyParaPrelude=Type-,
                // which Host.WriteIni writes.
                Assert.Equal("2h", (string)components["Basic Wall"]["attribute"]["Type-PG_IDENTITY_DATA"]["Fire Rating"]);
                Assert.Equal(200.0, (double)components["Basic Wall"]["attribute"]["CompoundStructure"]["0"]["Width"], 6);

                // The vase is a nested instance: its points are moved into the table's space.
                var table = Host.ReadEntry(zip, "geometrie/geometrie-1.json")["geometries"][(string)components["Table"]["guid"]];
                var positions = table["positions"].Select(v => (double)v).ToList();
                // Looks for any vertex whose summed distance from (304.8, 304.8, 914.4), that is
                // (1, 1, 3) times 304.8, is under 1e-6.
                Assert.Contains(Enumerable.Range(0, positions.Count / 3), i => Math.Abs(positions[3 * i] - 304.8) + Math.Abs(positions[3 * i + 1] - 304.8) + Math.Abs(positions[3 * i + 2] - 914.4) < 1e-6);
                // There is one material index per triangle, so the material index count is the
                // index count divided by three.
                Assert.Equal(table["indices"].Count() / 3, table["materialIndices"].Count());
                // Distinct keeps first-seen order, so the first triangles use material 0 and later
                // ones material 1.
                Assert.Equal(new[] { 0, 1 }, table["materialIndices"].Select(v => (int)v).Distinct());
                Assert.All(table["normals"], v => Assert.InRange((double)v, -1, 1));

                // The wall's first material id is the key of its entry in the materials file.
                var brick = Host.ReadEntry(zip, "materials/materials-1.json")["materials"][(string)components["Basic Wall"]["material"][0]];
                Assert.Equal("Brick", (string)brick["name"]);
                // The map names the Texture/0.png entry checked at the top of the test.
                Assert.Equal("0.png", (string)brick["map"]);
                Assert.Equal(0.5, (double)brick["mapScaleX"], 6);

                var plan = Host.ReadEntry(zip, "PlanViews/FloorPlan - Level 1.json");
                Assert.Equal(420.0, (double)plan["FileInfo"]["BoundBox"]["Max_X"]);
                Assert.Equal("#994C33", (string)plan["Elements"]["5"]["1"]["G"]["Fill"][0]);
                // Exactly one plan view file is written for this model.
                Assert.Single(zip.Entries, e => e.FullName.StartsWith("PlanViews/"));
            }
        }

        [Fact]
        public void ExportIsUnavailableOutsideA3DView()
        {
            Document doc = SampleModel.Build(Host.NewFolder());
            // Makes the first plan view the active view, so the command is no longer available.
            doc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).ToElements().OfType<View>().First();
            Assert.False(new ExportCmd().IsCommandAvailable(new UIApplication(new UIDocument(doc)), new CategorySet()));
        }

        [Fact]
        public void SettingsDialogWithoutIniCancelsOrCreatesTheDefaults()
        {
            Host.WriteIni(null);
            Document doc = SampleModel.Build(Host.NewFolder());

            // With no ini, a dialog naming BelroVio.ini appears; the empty input closes it, the
            // command returns Cancelled and writes no file.
            string dialog = Host.Run(new ExportCmd(), doc, "", out Result closed);
            Assert.Contains("BelroVio.ini", dialog);
            Assert.Equal(Result.Cancelled, closed);
            Assert.False(File.Exists(Host.IniPath));

            // Choosing command link 3 writes the ini with its defaults, but the run still ends
            // Cancelled rather than exporting.
            Host.Run(new ExportCmd(), doc, "3\n", out Result created);
            Assert.Equal(Result.Cancelled, created);
            string ini = File.ReadAllText(Host.IniPath);
            Assert.Contains("[UserData]", ini);
            Assert.Contains("JsonFilePath=D:\\workspace\\SOLNOTECViewer", ini);
            Assert.Contains("FamilyParaPrelude=FamilyPara-", ini);

            // With the ini there, no dialog stops the run.
            Assert.True(ConfigString.InitConfig());
            Assert.Equal(@"D:\workspace\SOLNOTECViewer", ConfigString.JsonFilePath);
        }

        [Fact]
        public void HelpTellsTheExportAndTheIniKeys()
        {
            // The "1" answers the help dialog's first command link.
            string text = Host.Run(new ExportHelp(), SampleModel.Build(Host.NewFolder()), "1\n", out Result result);
            Assert.Equal(Result.Succeeded, result);
            foreach (string key in new[] { "JsonFilePath", "FamilyParaPrelude", "AutodeskMaterialPath", ".zip" })
                Assert.Contains(key, text);
            // Availability is checked with null arguments, so the help command must not touch
            // them.
            Assert.True(new ExportHelp().IsCommandAvailable(null, null));
        }

        [Fact]
        public void AboutShowsTheAssemblyVersionAndPath()
        {
            string text = Host.Run(new ExportAbout(), SampleModel.Build(Host.NewFolder()), "", out Result result);
            Assert.Equal(Result.Succeeded, result);
            Assert.Contains(typeof(ExportAbout).Assembly.GetName().Version.ToString(), text);
            Assert.Contains(typeof(ExportAbout).Assembly.Location, text);
            Assert.True(new ExportAbout().IsCommandAvailable(null, null));
        }

        [Fact]
        public void Dwg2SvgWritesThePickedImportsLayersAndCurves()
        {
            string folder = Host.NewFolder();
            Document doc = SampleModel.Build(folder);
            // "D:/dwg.json" is a relative path wherever D: is not a drive, so the test points the
            // current directory at its own folder and restores it in finally.
            string oldDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                // No input means the pick's empty line cancels, and the command turns that into
                // Cancelled.
                Host.Run(new DWG2SVG(), doc, "", out Result cancelled);
                Assert.Equal(Result.Cancelled, cancelled);

                // Creates the folder the output file goes into when D: is not a drive.
                Directory.CreateDirectory("D:");
                // Picks element 19, the sample's DWG import; the pick only accepts ids the
                // document resolves.
                Host.Run(new DWG2SVG(), doc, "19\n", out Result result);
                Assert.Equal(Result.Succeeded, result);
                JObject json = JObject.Parse(File.ReadAllText("D:/dwg.json"));
                Assert.Equal(new[] { 255, 0, 0 }, json["layer"]["A-WALL"]["color"].Select(v => (int)v));
                var geo = json["geo"]["19"];
                // Curves are numbered from 1 in the order they are written: a line, an arc, a
                // circle, then a polyline.
                Assert.Equal(new[] { "line", "arc", "circle", "polyline" }, geo.Children<JProperty>().Select(p => (string)p.Value["type"]));
                // The door arc runs a quarter turn from its X axis around its centre (5, 0, 0).
                Assert.Equal("A-DOOR", (string)geo["2"]["layer"]);
                Assert.Equal(0, (double)geo["2"]["startangle"], 9);
                Assert.Equal(Math.PI / 2, (double)geo["2"]["endangle"], 9);
                Assert.False((bool)geo["2"]["clockwise"]);
                // The circle's radius is written as its semi-axis.
                Assert.Equal(0.5, (double)geo["3"]["semi-axis"]);
                // The polyline's coordinates are flattened, so 12 numbers are four points of x, y
                // and z.
                Assert.Equal(12, geo["4"]["coord"].Count());
            }
            finally
            {
                Environment.CurrentDirectory = oldDirectory;
            }
        }
    }
}
