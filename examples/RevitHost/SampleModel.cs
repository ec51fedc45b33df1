// The example host's model, built with the Revit stand-in: a wall with a textured material, a
// family instance holding a nested instance, a link holding one floor, a placed and an unplaced
// room, a pipe, a DWG import, a printable plan view with its drawing, and a 3D view as the active
// view. Ids follow the order of Add: the DWG import is element 19.
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Visual;

namespace RevitHost
{
    public static class SampleModel
    {
        /// <summary>A 1x1 PNG, the wall material's texture.</summary>
        private const string TexturePng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";

        /// <summary>The model; its texture is written into folder.</summary>
        public static Document Build(string folder)
        {
            // The folder must exist before the texture is written. CreateDirectory does nothing
            // when it already exists, so Build can run again on the same folder.
            Directory.CreateDirectory(folder);
            string texturePath = Path.Combine(folder, "brick.png");
            File.WriteAllBytes(texturePath, Convert.FromBase64String(TexturePng));

            var doc = new Document("SampleHouse", Path.Combine(folder, "SampleHouse.rvt"));

            // Materials: a textured brick in the generic schema, and a plain steel for the pipe.
            var bitmap = new Asset("UnifiedBitmapSchema", "",
                new AssetPropertyString("unifiedbitmap_Bitmap", texturePath),
                new AssetPropertyDistance("texture_RealWorldScaleX", 24, DisplayUnitType.DUT_DECIMAL_INCHES),
                new AssetPropertyDistance("texture_RealWorldScaleY", 12, DisplayUnitType.DUT_DECIMAL_INCHES),
                new AssetPropertyDistance("texture_RealWorldOffsetX", 0, DisplayUnitType.DUT_DECIMAL_INCHES),
                new AssetPropertyDouble("texture_WAngle", 90));
            // This asset holds six properties, one more than the five below which
            // MaterialInfoCollector looks for a library asset instead, so its own values are read.
            // The bitmap hangs off generic_diffuse as a connected property, and its 24 and 12 inch
            // scales are read as 2 and 1 feet.
            var brickAsset = new Asset("GenericSchema", "Sample Library",
                new AssetPropertyString("BaseSchema", "GenericSchema"),
                new AssetPropertyDoubleArray4d("generic_diffuse", 0.6, 0.3, 0.2, 1) { ConnectedProperties = { bitmap } },
                new AssetPropertyDouble("generic_bump_amount", 0.3),
                new AssetPropertyDouble("generic_self_illum_luminance", 0),
                new AssetPropertyBoolean("common_Tint_toggle", false),
                new AssetPropertyInteger("generic_reflectivity_at_0deg", 0));
            // Add numbers ids from 1 in call order: this appearance is 1, brick 2, steel 3, and so
            // on up to the 3D view at 22. Any Add inserted before the import moves it off 19.
            var brickAppearance = doc.Add(new AppearanceAssetElement(brickAsset) { Name = "Brick" });
            // The brick's color 153, 76, 51 is the plan hatch's fill #994C33. As a 0..1 surface
            // color it gives 0.6, 0.298, 0.2.
            var brick = doc.Add(new Material { Name = "Brick", Color = new Color(153, 76, 51), AppearanceAssetId = brickAppearance.Id });
            // Steel has no appearance element, so a material tree built for it holds neither asset
            // nodes nor the name that InitMaterialAsset adds.
            var steel = doc.Add(new Material { Name = "Steel", Color = new Color(160, 160, 170), Transparency = 0.25 });

            // A wall whose type has a compound structure.
            var wallType = doc.Add(new HostObjAttributes { Name = "Brick 200", CompoundStructure = new CompoundStructure(new[] { new CompoundStructureLayer(200 / 304.8, MaterialFunctionAssignment.Structure, brick.Id) }) });
            wallType.AddParameter("Fire Rating", BuiltInParameterGroup.PG_IDENTITY_DATA, "2h");
            // A wall is no Instance, so its box is already in model space, and its bounding box is
            // (0, 0, 0) to (20, 1, 10).
            var wall = doc.Add(new Element { Name = "Basic Wall", Category = new Category((int)BuiltInCategory.OST_Walls, "Walls"), TypeId = wallType.Id, Geometry = new GeometryElement(Box(new XYZ(0, 0, 0), new XYZ(20, 1, 10), brick.Id)) });
            wall.AddParameter("Comments", BuiltInParameterGroup.PG_IDENTITY_DATA, "exterior");
            wall.AddParameter("Length", BuiltInParameterGroup.PG_CONSTRAINTS, 20.0);

            // A table placed at (10, 5, 0), its vase a nested instance lifted onto it.
            var tableType = doc.Add(new FamilySymbol { Name = "Table 1200" });
            // The vase's box is in the table's symbol space. Moved by (1, 1, 3) it stands on the 3
            // ft top, and the table's translation then puts it at (11, 6, 3) to (11.5, 6.5, 4) in
            // the model.
            var vase = new GeometryInstance(new GeometryElement(Box(new XYZ(0, 0, 0), new XYZ(0.5, 0.5, 1), steel.Id)), Transform.CreateTranslation(new XYZ(1, 1, 3)));
            // The table's own box has no material while the vase uses steel. With the nested vase
            // included, the table's bounding box is (10, 5, 0) to (14, 7, 4).
            doc.Add(new FamilyInstance
            {
                Name = "Table", Category = new Category((int)BuiltInCategory.OST_Furniture, "Furniture"), TypeId = tableType.Id,
                Transform = Transform.CreateTranslation(new XYZ(10, 5, 0)),
                Geometry = new GeometryElement(Box(new XYZ(0, 0, 0), new XYZ(4, 2, 3), ElementId.InvalidElementId), vase)
            });

            // A link holding one floor.
            var site = new Document("Site", Path.Combine(folder, "Site.rvt"));
            // The slab is added to the site document, whose ids start again at 1, so it shares id
            // 1 with the host's brick appearance.
            site.Add(new Element { Name = "Slab", Category = new Category((int)BuiltInCategory.OST_Floors, "Floors"), Geometry = new GeometryElement(Box(new XYZ(-10, -10, -1), new XYZ(40, 40, 0), ElementId.InvalidElementId)) });
            var linkType = doc.Add(new ElementType { Name = "Site.rvt" });
            // The link keeps the identity transform, so the slab's (-10, -10, -1) to (40, 40, 0)
            // lands unchanged in host coordinates.
            doc.Add(new RevitLinkInstance { Name = "Site.rvt", Category = new Category((int)BuiltInCategory.OST_RvtLinks, "RVT Links"), TypeId = linkType.Id, LinkDocument = site });

            // Rooms: one placed, one that was never placed.
            var rooms = new Category((int)BuiltInCategory.OST_Rooms, "Rooms");
            doc.Add(new Room { Name = "Living 1", Category = rooms, Location = new LocationPoint(new XYZ(10, 10, 0)), Geometry = new GeometryElement(Box(new XYZ(1, 1, 0), new XYZ(19, 19, 9), ElementId.InvalidElementId)) });
            // This room has neither location nor geometry, so its bounding box is null.
            doc.Add(new Room { Name = "Store 2", Category = rooms });

            // A pipe whose piping system type gives its material.
            var systemType = doc.Add(new PipingSystemType { Name = "Domestic Cold Water", MaterialId = steel.Id });
            // Tagged MATERIAL_ASSET_PARAM, this is the parameter get_Parameter finds for that id.
            // It holds an ElementId, so its storage type is ElementId.
            systemType.AddParameter("Material", BuiltInParameterGroup.PG_MATERIALS, steel.Id, BuiltInParameter.MATERIAL_ASSET_PARAM);
            var system = doc.Add(new MEPSystem { Name = "DCW 1", TypeId = systemType.Id });
            // The segment names brick while the system type names steel, so the material a reader
            // reports shows which of the two it followed.
            var segment = doc.Add(new PipeSegment { Name = "Copper", MaterialId = brick.Id });
            doc.Add(new Pipe { Name = "Pipe", Category = new Category((int)BuiltInCategory.OST_PipeCurves, "Pipes"), MEPSystem = system, PipeSegment = segment, Geometry = new GeometryElement(Box(new XYZ(0, 2, 8), new XYZ(20, 2.2, 8.2), ElementId.InvalidElementId)) });

            // A DWG import whose layers are its category's subcategories.
            var dwgCategory = new Category(9001, "site.dwg");
            var wallLayer = new Category(9002, "A-WALL") { LineColor = new Color(255, 0, 0) };
            var doorLayer = new Category(9003, "A-DOOR") { LineColor = new Color(0, 255, 0) };
            // A curve reaches its layer through its GraphicsStyleId, then the style's
            // GraphicsStyleCategory, then that category's name and LineColor: red for A-WALL,
            // green for A-DOOR.
            dwgCategory.SubCategories.AddRange(new[] { wallLayer, doorLayer });
            var wallStyle = doc.Add(new GraphicsStyle { Name = "A-WALL", GraphicsStyleCategory = wallLayer });
            var doorStyle = doc.Add(new GraphicsStyle { Name = "A-DOOR", GraphicsStyleCategory = doorLayer });
            var cadType = doc.Add(new CADLinkType { Name = "site.dwg", Path = Path.Combine(folder, "site.dwg") });
            // A quarter arc of radius 3 about (5, 0, 0), from angle 0 to π/2, runs from (8, 0, 0)
            // to (5, 3, 0).
            var door = Arc.Create(new XYZ(5, 0, 0), 3, 0, Math.PI / 2, XYZ.BasisX, XYZ.BasisY);
            door.GraphicsStyleId = doorStyle.Id;
            var column = Arc.Create(new XYZ(15, 5, 0), 0.5, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
            // The full circle is made unbound, so the import holds an unbound curve beside its
            // bound ones.
            column.MakeUnbound();
            column.GraphicsStyleId = wallStyle.Id;
            var outline = PolyLine.Create(new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) });
            outline.GraphicsStyleId = wallStyle.Id;
            var partition = Line.CreateBound(new XYZ(10, 0, 0), new XYZ(10, 10, 0));
            partition.GraphicsStyleId = wallStyle.Id;
            // The curves sit one level down, in a GeometryInstance with the identity transform, so
            // a reader must step into that instance to reach them.
            doc.Add(new ImportInstance
            {
                Name = "site.dwg", Category = dwgCategory, TypeId = cadType.Id,
                Geometry = new GeometryElement(new GeometryInstance(new GeometryElement(partition, door, column, outline), Transform.Identity))
            });

            // A printable plan view with its drawing, a template that can't be printed, and the 3D view.
            var plan = doc.Add(new ViewPlan { Name = "Level 1" });
            plan.Drawing.MaxX = 420;
            plan.Drawing.MaxY = 297;
            plan.Drawing.LineTypes.Add(new DrawingLineType { Name = "Continuous", TotalLength = 0, Description = "Solid line" });
            plan.Drawing.Layers.Add(new DrawingLayer { Name = "0", IsZeroLayer = true });
            plan.Drawing.Layers.Add(new DrawingLayer { Name = "A-WALL", LineWeight = 50 });
            // Both entities carry the wall's id, 5, so mapping drawing entities back to elements
            // finds the wall twice. The bounds 10..210 by 10..20 match the path's corners.
            var wallEntity = new DrawingEntity { ElementId = wall.Id, Type = "Polyline", Layer = "A-WALL", LineType = "Continuous", LineWeight = 50, MinX = 10, MinY = 10, MaxX = 210, MaxY = 20 };
            wallEntity.Geometry.Add(new DrawingPath { Path = "M10 10 L210 10 L210 20 L10 20 Z", Stroke = "#000000" });
            // The hatch repeats the wall's outline with IsFillValued set, a fill in the brick's
            // color and no stroke.
            var hatchEntity = new DrawingEntity { ElementId = wall.Id, Type = "Hatch", Layer = "A-WALL", LineType = "Continuous", MinX = 10, MinY = 10, MaxX = 210, MaxY = 20, IsFillValued = true };
            hatchEntity.Geometry.Add(new DrawingPath { Path = "M10 10 L210 10 L210 20 L10 20 Z", Fill = "#994C33", Stroke = "none" });
            plan.Drawing.Entities.AddRange(new[] { wallEntity, hatchEntity });
            // The template differs from Level 1 in having CanBePrinted false and an empty drawing.
            doc.Add(new ViewPlan { Name = "Plan Template", CanBePrinted = false });
            doc.ActiveView = doc.Add(new View3D { Name = "{3D}" });
            return doc;
        }

        /// <summary>A box's six faces, each counter-clockwise seen from outside.</summary>
        public static Solid Box(XYZ min, XYZ max, ElementId materialId)
        {
            double x0 = min.X, y0 = min.Y, z0 = min.Z, x1 = max.X, y1 = max.Y, z1 = max.Z;
            // Faces come in the order bottom, top, y0 side, y1 side, x0 side, x1 side. Each face's
            // corner order sets its winding, so swapping two corners turns that face inward.
            double[][,] faces =
            {
                new double[,] { { x0, y0, z0 }, { x0, y1, z0 }, { x1, y1, z0 }, { x1, y0, z0 } },
                new double[,] { { x0, y0, z1 }, { x1, y0, z1 }, { x1, y1, z1 }, { x0, y1, z1 } },
                new double[,] { { x0, y0, z0 }, { x1, y0, z0 }, { x1, y0, z1 }, { x0, y0, z1 } },
                new double[,] { { x0, y1, z0 }, { x0, y1, z1 }, { x1, y1, z1 }, { x1, y1, z0 } },
                new double[,] { { x0, y0, z0 }, { x0, y0, z1 }, { x0, y1, z1 }, { x0, y1, z0 } },
                new double[,] { { x1, y0, z0 }, { x1, y1, z0 }, { x1, y1, z1 }, { x1, y0, z1 } },
            };
            var result = new PlanarFace[6];
            for (int f = 0; f < 6; f++)
            {
                var corners = new XYZ[4];
                for (int c = 0; c < 4; c++) corners[c] = new XYZ(faces[f][c, 0], faces[f][c, 1], faces[f][c, 2]);
                result[f] = new PlanarFace(corners, materialId);
            }
            return new Solid(result);
        }
    }
}
