/*
 * Pins down the rules the export and DWG2SVG rely on, one test each. The rules cover ini reading
 * and writing, culture-proof number strings and matrices, element attributes and linked ids,
 * texture path lookup, schema name mapping, material JSON, mesh sharing, repeated links, and how
 * DWG curves are written. Several helpers keep static state: ConfigString,
 * GlobalVars.gLstUnknownCategory and ExportMonitor. Tests that change that state or the thread
 * culture put it back in finally, and Dispose removes the ini after each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RevitHost;
using Xunit;

namespace BelroVio.Tests
{
    /// <summary>The rules the export and DWG2SVG rest on.</summary>
    public class RulesTests : IDisposable
    {
        public void Dispose() => Host.WriteIni(null);

        [Fact]
        public void IniReadsMatchIgnoringCaseAndFallBackToTheDefault()
        {
            string ini = Path.Combine(Host.NewFolder(), "a.ini");
            var value = new StringBuilder(8);
            // The file does not exist yet, so the default is used. A buffer of 8 holds 7
            // characters and a terminator, so "fallback" comes back cut to "fallbac".
            NativeMethods.GetPrivateProfileString("UserData", "JsonFilePath", "fallback", value, 8, ini);
            Assert.Equal("fallbac", value.ToString());

            // The key in [Other] must not match. [userdata] and " JSONFILEPATH " match ignoring
            // case, and the spaces around key and value are trimmed, giving "/out/put"; the
            // leading "; note" is a comment line.
            File.WriteAllText(ini, "; note\n[Other]\njsonfilepath=no\n[userdata]\n JSONFILEPATH = /out/put \n");
            NativeMethods.GetPrivateProfileString("UserData", "JsonFilePath", "fallback", value, 256, ini);
            Assert.Equal("/out/put", value.ToString());
            // A key that no section holds gives the default.
            NativeMethods.GetPrivateProfileString("UserData", "Missing", "fallback", value, 256, ini);
            Assert.Equal("fallback", value.ToString());
        }

        [Fact]
        public void IniWritesCreateTheSectionAndKeyOrReplaceTheValue()
        {
            string ini = Path.Combine(Host.NewFolder(), "a.ini");
            NativeMethods.WritePrivateProfileString("UserData", "JsonFilePath", "/one", ini);
            NativeMethods.WritePrivateProfileString("SystemData", "FamilyParaPrelude", "P-", ini);
            // The names differ only in case from the first write, so the existing line is replaced
            // and keeps its original spelling.
            NativeMethods.WritePrivateProfileString("userdata", "jsonfilepath", "/two", ini);
            // The new key goes after the last key of [UserData], before [SystemData], as the
            // expected line order shows.
            NativeMethods.WritePrivateProfileString("UserData", "Extra", "x", ini);
            Assert.Equal(new[] { "[UserData]", "JsonFilePath=/two", "Extra=x", "[SystemData]", "FamilyParaPrelude=P-" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void NumberStringsFollowTheCurrentCultureAndMatricesRunColumnByColumn()
        {
            string folder = Host.NewFolder();
            Host.WriteIni(Path.Combine(folder, "out"));
            Document doc = SampleModel.Build(folder);
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so this checks that the matrix string round-trips
            // whatever the decimal separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The expected array is BasisX, BasisY, BasisZ, each followed by 0, then Origin
                // followed by 1. BasisZ is left at its default and comes out as (0, 0, 1).
                var transform = new Transform { BasisX = new XYZ(0, 1, 0), BasisY = new XYZ(-1, 0, 0), Origin = new XYZ(1.5, 2, 3) };
                string matrix = ExportUtility.GetMatrixAsString(ref transform);
                Assert.Equal(new[] { 0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 1.5, 2, 3, 1 }, ExportUtility.GetMatrixStringAsDoubleArray(matrix));
                // 255 goes to bits 16 to 23, 128 to bits 8 to 15 and 0 to bits 0 to 7, giving
                // 0xFF8000.
                Assert.Equal(0xFF8000, ExportUtility.ColorToInt(new Color(255, 128, 0)));

                Host.Run(new ExportCmd(), doc, "", out Result result);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "out", "SampleHouse.zip")))
            {
                var pipe = Host.ReadEntry(zip, "components/components-1.json")["components"].Single(c => (string)c["name"] == "Pipe");
                // These are the boundaries from an export run under de-DE, rounded to 6 places.
                // Each is a multiple of 304.8: 609.6 is 2 and 6096 is 20, so the numbers were not
                // misread by the culture.
                Assert.Equal(new[] { 0, 609.6, 2438.4, 6096, 670.56, 2499.36 }, pipe["minBoundary"].Concat(pipe["maxBoundary"]).Select(v => Math.Round((double)v, 6)));
            }
        }

        [Fact]
        public void ElementPropertiesNameUnknownCategoriesGroupMembersAndLinkedIds()
        {
            Document doc = SampleModel.Build(Host.NewFolder());
            // Category 4242 is no known category, so its id and name are recorded in
            // GlobalVars.gLstUnknownCategory.
            var group = doc.Add(new Group { Name = "Bay", Category = new Category(4242, "Custom Groups") });
            group.MemberIds.AddRange(new[] { new ElementId(5), new ElementId(7) });
            string value = null;

            ElementAttributes attributes = ExportUtility.GetElementProperties(doc, group, true);
            Assert.True(attributes.Get(ConfigString.ElementSolnoTecGroup, ConfigString.ElementCategory, ref value));
            Assert.Equal("Custom Groups", value);
            Assert.Contains(new KeyValuePair<int, string>(4242, "Custom Groups"), GlobalVars.gLstUnknownCategory);
            Assert.True(attributes.Get(ConfigString.ElementSolnoTecGroup, ConfigString.ElementModelGroupIds, ref value));
            // Member ids are joined with single spaces.
            Assert.Equal("5 7", value);
            Assert.False(attributes.IsExistAttribute(ConfigString.ElementSolnoTecGroup, ConfigString.ElementBoundingBox));

            // These statics switch GetElementProperties into linked-file mode. Reset in finally
            // keeps them from leaking into later tests.
            ExportMonitor.IsInLinkedFile = true;
            ExportMonitor.RvtLinkId = "8";
            try
            {
                ExportUtility.GetElementProperties(doc, group, false).Get(ConfigString.ElementSolnoTecGroup, ConfigString.ElementId, ref value);
            }
            finally
            {
                ExportMonitor.Reset();
            }
            // In linked-file mode the id is the link id, an underscore and the element's own id.
            Assert.Equal("8_" + group.Id, value);
        }

        [Fact]
        public void TexturePathsTakeTheFirstPathAndFallBackToTheMaterialLibrary()
        {
            string folder = Host.NewFolder();
            // Both JsonFilePath and AutodeskMaterialPath point at the test folder, and InitConfig
            // loads them.
            Host.WriteIni(folder, folder);
            Assert.True(ConfigString.InitConfig());
            // Only the part before the first '|' is used, and a relative path is joined to
            // AutodeskMaterialPath.
            Assert.Equal(Path.Combine(folder, "Mats/brick.png"), ExportUtility.GetMaterialAbsolutePath("Mats/brick.png|other.png"));
            Assert.Equal("/abs/brick.png", ExportUtility.GetMaterialAbsolutePath("/abs/brick.png"));

            Directory.CreateDirectory(Path.Combine(folder, "1", "Mats"));
            File.WriteAllText(Path.Combine(folder, "1", "Mats", "brick.png"), "png");
            // The given absolute path does not exist, but a file of the same name below the
            // material path, here two folders deep, is found instead.
            Assert.True(File.Exists(ExportUtility.GetImageRealPath("/moved/away/brick.png", "House")));

            // Clears the monitor so the summary holds only this lookup.
            ExportMonitor.Reset();
            // stone.png exists nowhere, so the lookup gives an empty string and the monitor
            // records the path it could not find.
            Assert.Equal(string.Empty, ExportUtility.GetImageRealPath("/moved/away/stone.png", "House"));
            Assert.Contains("/moved/away/stone.png", ExportMonitor.GetSummary());
        }

        [Fact]
        public void SchemaNamesMapByTheirLongestPrefix()
        {
            // The converter's table must be filled before Convert is called.
            MaterialTree.MaterialStringConverter.InitMaterialConverter();
            Assert.Equal("decApp_bump_map", MaterialTree.MaterialStringConverter.Convert("DecalAppearanceSchema", "generic_bump_map"));
            // MetallicPaintSchema and MetalSchema share a start, and the longer matching prefix
            // decides which table applies.
            Assert.Equal("metallicpaint_base_color", MaterialTree.MaterialStringConverter.Convert("MetallicPaintSchema", "generic_diffuse"));
            Assert.Equal("diffuse_color", MaterialTree.MaterialStringConverter.Convert("MetalSchema", "generic_diffuse"));
            // For concrete, the diffuse map maps to the same name as the colour.
            Assert.Equal("concrete_color", MaterialTree.MaterialStringConverter.Convert("ConcreteSchema", "generic_diffuse_map"));
            Assert.Equal("concrete_bump_map", MaterialTree.MaterialStringConverter.Convert("ConcreteSchema", "generic_bump_map"));
            // A schema with no entry gives an empty string.
            Assert.Equal(string.Empty, MaterialTree.MaterialStringConverter.Convert("FabricSchema", "generic_diffuse"));
        }

        [Fact]
        public void MaterialJsonTakesTheSchemaFromTheGenericPathPrefersTheSurfaceColourAndWritesOffsetsInMillimetres()
        {
            MaterialTree.MaterialStringConverter.InitMaterialConverter();
            var tree = new MaterialTree { Uid = "m" };
            MaterialTree.Node root = tree.GetRoot();
            // The folder name in the generic path, Hardwood, picks the schema, so hardwood_color
            // is read from the next child.
            root.AddChild().SetKeyValue("ImplementationGeneric", "Mats\\Hardwood\\Generic.xml");
            root.AddChild().SetKeyValue("hardwood_color", "0.5 0.4 0.3 1");
            // When a surface colour is present it becomes the colour, and the schema's own colour
            // goes to specular instead.
            root.AddChild().SetKeyValue("SOLNOTEC_surceface_color", "1 0 0 1");
            MaterialTree.Node bitmap = root.AddChild();
            bitmap.SetKeyValue(MaterialTree.MaterialStringConverter.Convert("Hardwood", "generic_bump_map"), "");
            bitmap = bitmap.AddChild();
            bitmap.SetKeyValue("AssetSchema", "UnifiedBitmapSchema");
            // The bitmap path must name a real file, so the test points it at its own assembly.
            bitmap.AddChild().SetKeyValue("unifiedbitmap_Bitmap", typeof(LstJsonMaterial).Assembly.Location);
            // 0.5 feet times 304.8 is the 152.4 millimetres checked below as aoMapOffsetX.
            bitmap.AddChild().SetKeyValue("texture_RealWorldOffsetX", "0.5");
            DataCenter.Init();
            // A key no child holds gives a default pair whose Key is null.
            Assert.Null(root.GetChildsContent("missing").Key);

            var json = new JObject();
            Assert.True(new LstJsonMaterial().RevitMaterial2JsonObject(tree, ref json));
            Assert.Equal(new[] { 1.0, 0, 0 }, json["color"].Select(v => (double)v));
            Assert.Equal(new[] { 0.5, 0.4, 0.3 }, json["specular"].Select(v => (double)v));
            Assert.Equal(152.4, (double)json["aoMapOffsetX"], 6);
        }

        [Fact]
        public void IdenticalMeshesShareOneGeometry()
        {
            var geometries = new LstJsonGeometrie();
            // Builds a one-triangle mesh; only the first point's x changes between calls.
            Func<double, RevitElement> mesh = x =>
            {
                var element = new RevitElement();
                foreach (var p in new[] { new XYZ(x, 0, 0), new XYZ(1, 0, 0), new XYZ(0, 1, 0) }) element.AddPoint(p);
                element.AddFace(new RevitElement.Face(0, 1, 2, element.AddMaterialName("m")));
                return element;
            };
            // Add returns the index of the geometry used. An identical mesh returns the earlier
            // index 0 instead of a new one, and a different mesh gets 1.
            Assert.Equal(0, geometries.Add(mesh(0)));
            Assert.Equal(1, geometries.Add(mesh(0.5)));
            Assert.Equal(0, geometries.Add(mesh(0)));
        }

        [Fact]
        public void LinkPlacedTwiceIsPlacedByEachTransformAndExportsItsRoomsOnceAndRealisticStyleTakesTheAppearanceColour()
        {
            string folder = Host.NewFolder();
            Host.WriteIni(Path.Combine(folder, "out"));
            Document doc = SampleModel.Build(folder);
            var link = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElements().Cast<RevitLinkInstance>().Single();
            // Adds a room to the linked document, which both link instances below share.
            link.GetLinkDocument().Add(new Room { Name = "Yard", Category = new Category((int)BuiltInCategory.OST_Rooms, "Rooms"), Location = new LocationPoint(XYZ.Zero), Geometry = new GeometryElement(SampleModel.Box(XYZ.Zero, new XYZ(1, 1, 1), ElementId.InvalidElementId)) });
            // A second instance of the same link, moved 100 feet, is 30480 millimetres along x in
            // the slab's matrix.
            doc.Add(new RevitLinkInstance { Name = "Site.rvt", Category = link.Category, TypeId = link.TypeId, LinkDocument = link.GetLinkDocument(), Transform = Transform.CreateTranslation(new XYZ(100, 0, 0)) });
            ((View)doc.ActiveView).DisplayStyle = DisplayStyle.Realistic;

            Host.Run(new ExportCmd(), doc, "", out Result result);

            Assert.Equal(Result.Succeeded, result);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "out", "SampleHouse.zip")))
            {
                var components = Host.ReadEntry(zip, "components/components-1.json")["components"];
                var names = components.Select(c => (string)c["name"]).ToList();
                Assert.Equal(new[] { 0, 30480.0 }, components.Where(c => (string)c["name"] == "Slab").Select(c => (double)c["matrix"][12]));
                // The link is placed twice, but its room is exported once.
                Assert.Equal(1, names.Count(n => n == "Yard"));
                var brick = Host.ReadEntry(zip, "materials/materials-1.json")["materials"].Children<JProperty>().Single(p => (string)p.Value["name"] == "Brick").Value;
                Assert.Equal(new[] { 0.6, 0.3, 0.2 }, brick["color"].Select(v => (double)v));
            }
        }

        [Fact]
        public void ExportGoesPastPipeSystemsWithoutTheMaterialParameterMatrixAssetsAndLinkCategoryMeshesAndKeepsNestedPlacementsAndDottedViewNames()
        {
            string folder = Host.NewFolder();
            Host.WriteIni(Path.Combine(folder, "out"));
            Document doc = SampleModel.Build(folder);
            // An appearance asset holding only a texture transform matrix must not stop the
            // export.
            var asset = doc.Add(new AppearanceAssetElement(new Asset("GenericSchema", "", new AssetPropertyDoubleMatrix44("texture_Transform", 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1))));
            var tile = doc.Add(new Material { Name = "Tile", AppearanceAssetId = asset.Id });
            // The pipe's material comes from its system type's MaterialId, so Pipe 2 shows Tile.
            var system = doc.Add(new MEPSystem { TypeId = doc.Add(new PipingSystemType { MaterialId = tile.Id }).Id });
            // A unit box raised 20 feet: its highest point, 21 feet, is 6400.8 millimetres, which
            // shows the nested placement is kept.
            var raised = new GeometryInstance(new GeometryElement(SampleModel.Box(XYZ.Zero, new XYZ(1, 1, 1), ElementId.InvalidElementId)), Transform.CreateTranslation(new XYZ(0, 0, 20)));
            doc.Add(new Pipe { Name = "Pipe 2", Category = new Category((int)BuiltInCategory.OST_PipeCurves, "Pipes"), MEPSystem = system, Geometry = new GeometryElement(raised) });
            // An element in the RVT Links category is left out even though it has its own mesh.
            doc.Add(new Element { Name = "Link Box", Category = new Category((int)BuiltInCategory.OST_RvtLinks, "RVT Links"), Geometry = new GeometryElement(SampleModel.Box(XYZ.Zero, new XYZ(1, 1, 1), ElementId.InvalidElementId)) });
            // The dot in "Level 1.5" must stay in the file name instead of being taken as an
            // extension.
            doc.Add(new ViewPlan { Name = "Level 1.5" });

            Host.Run(new ExportCmd(), doc, "", out Result result);

            Assert.Equal(Result.Succeeded, result);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "out", "SampleHouse.zip")))
            {
                var components = Host.ReadEntry(zip, "components/components-1.json")["components"].ToDictionary(c => (string)c["name"]);
                Assert.DoesNotContain("Link Box", components.Keys);
                var pipe = Host.ReadEntry(zip, "geometrie/geometrie-1.json")["geometries"][(string)components["Pipe 2"]["guid"]];
                Assert.Equal(6400.8, pipe["positions"].Select(v => (double)v).Max(), 6);
                Assert.Equal("Tile", (string)Host.ReadEntry(zip, "materials/materials-1.json")["materials"][(string)components["Pipe 2"]["material"][0]]["name"]);
                Assert.NotNull(zip.GetEntry("PlanViews/FloorPlan - Level 1.5.json"));
                Assert.NotNull(zip.GetEntry("PlanViews/FloorPlan - Level 1.json"));
            }
        }

        [Fact]
        public void Dwg2SvgWritesPointsEllipsesSplinesUnknownCurvesAndPlacedArcsOfEitherDirection()
        {
            // ExportPlane.Convert is called directly on a small document, with no pick or output
            // file.
            var doc = new Document("Drawing", "/drawing.rvt");
            var layer = new Category(7, "A-ANNO") { LineColor = new Color(1, 2, 3) };
            var style = doc.Add(new GraphicsStyle { GraphicsStyleCategory = layer });
            var point = Point.Create(new XYZ(1, 2, 3));
            // Only the point gets a graphics style, so only its entry has a layer; the ellipse has
            // none.
            point.GraphicsStyleId = style.Id;
            var ellipse = Ellipse.CreateCurve(new XYZ(0, 0, 0), 4, 2, XYZ.BasisX, XYZ.BasisY, 0, 1);
            // A degree-1 spline with four knots and two control points, written as 6 flattened
            // coordinates.
            var spline = NurbSpline.CreateCurve(1, new[] { 0.0, 0, 1, 1 }, new[] { XYZ.Zero, new XYZ(1, 1, 0) }, new[] { 1.0, 1 });
            // Both arcs run a quarter turn, the first counter-clockwise through the lower left,
            // the second clockwise through the lower right; their block is placed at (10, 0, 0).
            var arcs = new GeometryInstance(new GeometryElement(Arc.Create(XYZ.Zero, 1, Math.PI, 1.5 * Math.PI, XYZ.BasisX, XYZ.BasisY), Arc.Create(XYZ.Zero, 1, 0, Math.PI / 2, XYZ.BasisX, -1 * XYZ.BasisY)), Transform.CreateTranslation(new XYZ(10, 0, 0)));
            // The Edge is no curve type the converter knows, so it is written with the type
            // "unknow".
            var import = doc.Add(new ImportInstance { Category = new Category(6, "drawing.dwg"), Geometry = new GeometryElement(point, ellipse, spline, new Edge(), arcs) });
            import.Category.SubCategories.Add(layer);

            var json = new JObject();
            Assert.True(new ExportPlane(doc).Convert(import, ref json));

            Assert.Equal(new[] { 1, 2, 3 }, json["layer"]["A-ANNO"]["color"].Select(v => (int)v));
            var geo = json["geo"][import.Id.ToString()];
            Assert.Equal("A-ANNO", (string)geo["1"]["layer"]);
            Assert.Equal(new[] { 1.0, 2, 3 }, geo["1"]["coord"].Select(v => (double)v));
            Assert.Null(geo["2"]["layer"]);
            Assert.Equal(4.0, (double)geo["2"]["semi-minoraxis"]);
            Assert.Equal(new[] { 0.0, 0, 0, 1, 1, 0 }, geo["3"]["ctrlpoints"].Select(v => (double)v));
            Assert.Equal(4, geo["3"]["knots"].Count());
            Assert.Equal("unknow", (string)geo["4"]["type"]);
            // The instance's translation moves the first arc's centre to (10, 0, 0).
            Assert.Equal(new[] { 10.0, 0, 0 }, geo["5"]["coord"].Select(v => (double)v));
            // The second arc's Y axis points down, so its 0 to π/2 in its own frame is 0 to -π/2
            // in the world, written as 0 to 1.5π and clockwise.
            Assert.Equal(new[] { Math.PI, 1.5 * Math.PI, 0, 1.5 * Math.PI }.Select(a => Math.Round(a, 9)), new[] { geo["5"], geo["6"] }.SelectMany(a => new[] { (double)a["startangle"], (double)a["endangle"] }).Select(a => Math.Round(a, 9)));
            Assert.Equal(new[] { false, true }, new[] { geo["5"], geo["6"] }.Select(a => (bool)a["clockwise"]));
        }
    }
}
