/*
 * Turns one picked element, expected to be an imported CAD instance, into a JSON object with two
 * keys. "layer" maps each subcategory name to its line colour as [r, g, b], and "geo" maps the
 * element id to a map of numbered geometry records. Convert reads the subcategories, then fetches
 * the element's geometry and passes each top-level object to DealGeoInstance, which recurses
 * through instances and sends each leaf to DealSingleObject. DealSingleObject picks a Get* builder
 * by exact runtime type, and each builder writes a "type" tag, an optional layer name from
 * GetLayerName and coordinates as flat arrays. Record numbers come from m_Id, which lives as long
 * as the ExportPlane instance.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    class ExportPlane
    {
        /// <summary>
        /// JSON keys shared by the Get* builders; every record carries s_Type, and carries s_Layer
        /// only when a layer name was found.
        /// </summary>
        private static readonly string s_Type = "type";
        private static readonly string s_Layer = "layer";
        private static readonly string s_Coord = "coord";
        private static readonly string s_SMinAxis = "semi-minoraxis";
        private static readonly string s_SMajAxis = "semi-majoraxis";
        private static readonly string s_Ctrlpoint = "ctrlpoints";
        private static readonly string s_Weight = "weights";
        private static readonly string s_Knot = "knots";
        private static readonly string s_Degree = "degree";
        private static readonly string s_SAxis = "semi-axis";
        private static readonly string s_StartAngle = "startangle";
        private static readonly string s_EndAngle = "endangle";
        private static readonly string s_Clockwise = "clockwise";

        /// <summary>
        /// Last id handed out by DealGeoInstance. It is never reset, so a second Convert on the
        /// same instance continues the numbering instead of starting again at 1.
        /// </summary>
        private int m_Id = 0;
        /// <summary>
        /// Document used for the type, graphics style and active view lookups; set once by the
        /// constructor.
        /// </summary>
        private Document m_doc = null;

        public ExportPlane(Document doc)
        {
            m_doc = doc;
        }


        /// <summary>
        /// Fills planeObj in place and returns true whenever it returns; a failure while reading
        /// layers is swallowed, but a failure during geometry extraction propagates to the caller.
        /// planeObj must not already hold "layer" or "geo", because JObject.Add throws on an
        /// existing key.
        /// </summary>
        public bool Convert(Element importelement, ref JObject planeObj)
        {

            #region 图层
            try
            {
                ImportInstance importInstance = importelement as ImportInstance;
                CADLinkType cadLinkType = m_doc.GetElement(importInstance.GetTypeId()) as CADLinkType;
                string name = ModelPathUtils.ConvertModelPathToUserVisiblePath(cadLinkType.GetExternalFileReference().GetAbsolutePath());
            }
            catch (Exception)
            {
            }

            JObject layerJson = new JObject();
            {
                /* dwg layer color, like this
                 * Rebar_Constraints:    { color: [255, 0, 0] },
                 * N55:    { color: [255, 0, 0] },
                 * __Viewport:    { color: [0, 255, 0] },
                 */

                try
                {
                    // A missing category or a duplicate subcategory name (JObject.Add throws)
                    // lands in the catch, which stops the loop and keeps only the layers added so
                    // far; the empty or partial map is still written below.
                    var categories = importelement.Category.SubCategories;
                    foreach (Category c in categories)
                    {
                        JObject categoryJson = new JObject();
                        using (Color color = c.LineColor)
                        {
                            // Channels are stored as ints from 0 to 255, in red, green, blue
                            // order.
                            JArray jArray = new JArray();
                            jArray.Add((int)color.Red);
                            jArray.Add((int)color.Green);
                            jArray.Add((int)color.Blue);

                            categoryJson.Add("color", jArray);
                        }

                        layerJson.Add(c.Name, categoryJson);
                    }
                }
                catch (Exception)
                {
                }

            }
            // Added even when empty, so "layer" is always present once Convert returns.
            planeObj.Add("layer", layerJson);
            #endregion


            #region 图元
            {
                JObject geoInstanceJson = new JObject();

                {
                    /* 
                     * => "ImportInstanceId":
                     */

                    JObject geoJson = new JObject();

                    {
                        // IncludeNonVisibleObjects keeps geometry that would otherwise be left
                        // out, View ties the extraction to the active view, and ComputeReferences
                        // asks Revit to attach references to the returned geometry.
                        GeometryElement geometryElement = importelement.get_Geometry(new Options() { ComputeReferences = true, IncludeNonVisibleObjects = true, View = m_doc.ActiveView });
                        foreach (var geoObject in geometryElement)
                        {
                            // Every object, however deeply nested, ends up in this one geoJson map
                            // under an id from m_Id.
                            DealGeoInstance(geoObject, ref geoJson);
                        }
                    }

                    // The only key under "geo" is the picked element's id as a string.
                    geoInstanceJson.Add(importelement.Id.ToString(), geoJson);
                }

                planeObj.Add("geo", geoInstanceJson);
            }
            #endregion


            return true;
        }

        /// <summary>
        /// Walks nested instances depth-first and flattens them into a single map. Each instance's
        /// geometry is placed by its transform, so coordinates are in the model's space.
        /// </summary>
        private void DealGeoInstance(GeometryObject geoObject, ref JObject planeObj)
        {
            // Null objects are ignored here; null records returned by DealSingleObject are
            // filtered separately below.
            if (geoObject == null)
                return;

            // The exact type comparison means only GeometryInstance itself recurses; its nested
            // objects go back through this same method.
            if (geoObject.GetType() == typeof(GeometryInstance))
            {
                GeometryElement geometryElement = (geoObject as GeometryInstance).GetInstanceGeometry();
                foreach (var geo in geometryElement)
                {
                    DealGeoInstance(geo, ref planeObj);
                }
            }
            else
            {
                JObject geoobj = DealSingleObject(geoObject);
                if (geoobj != null)
                {
                    // Pre-increment: with m_Id at 0, the first kept record is keyed "1". Null
                    // records leave m_Id unchanged, so the kept ids run without gaps.
                    planeObj.Add((++m_Id).ToString(), geoobj);
                }
            }
        }

        private JObject DealSingleObject(GeometryObject geo)
        {
            // Exact runtime types are compared, so an object whose type is not one of those listed
            // falls to the "unknow" branch, even if it derives from a listed type.
            System.Type type = geo.GetType();
            if (type == typeof(Point))
            {
                return GetPoint(geo as Point);
            }
            else if (type == typeof(NurbSpline))
            {
                NurbSpline nurbspline = geo as NurbSpline;
                return GetNurbSpline(nurbspline);
            }
            else if (type == typeof(Ellipse))
            {
                Ellipse ellipse = geo as Ellipse;
                return GetEllipse(ellipse);
            }
            else if (type == typeof(Solid))
            {
                Solid solid = geo as Solid;
                return GetSolid(solid);
            }
            else if (type == typeof(Line))
            {
                Line line = geo as Line;
                return GetLine(line);
            }
            else if (type == typeof(PolyLine))
            {
                PolyLine polyline = geo as PolyLine;
                return GetPolyline(polyline);
            }
            else if (type == typeof(Arc))
            {
                Arc arc = geo as Arc;
                // A bound arc has end points and gets start and end angles; an unbound arc is a
                // full circle and is written with only its centre and radius.
                return arc.IsBound ? GetArc(arc) : GetCircle(arc);
            }
            else
            {
                // An unrecognised object still gets a record that holds only the type tag
                // "unknow", so it uses up an id.
                JObject jobject = new JObject();
                jobject.Add(s_Type, "unknow");

                return jobject;
            }
        }

        /// <summary>
        /// Resolves the object's graphics style and returns its category name. Any failure, such as
        /// an id that does not resolve to a GraphicsStyle and so makes the property access throw,
        /// returns an empty string, which every caller treats as "no layer key".
        /// </summary>
        private string GetLayerName(ElementId GraphicsStyleId)
        {
            try
            {
                // The style object is disposed once its name is read; the returned string is
                // unaffected.
                using (GraphicsStyle graphicsStyle = m_doc.GetElement(GraphicsStyleId) as GraphicsStyle)
                {
                    return graphicsStyle.GraphicsStyleCategory.Name;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private JObject GetPoint(Point pt)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "point");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(pt.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                /*
                 * coord:[x, y, z]
                 */

                JArray jarray = new JArray() { pt.Coord.X, pt.Coord.Y, pt.Coord.Z };
                jobject.Add(s_Coord, jarray);
            }

            return jobject;
        }

        /// <summary>
        /// Control points are flattened into x, y, z triples in CtrlPoints order, followed by
        /// weights, knots and degree exactly as the spline reports them. Nothing is converted or
        /// checked, so each array's length follows the spline's own counts.
        /// </summary>
        private JObject GetNurbSpline(NurbSpline nurbspline)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "NurbSpline");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(nurbspline.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            JArray jarray = new JArray();
            {
                /* ctrpoints:
                 * [
                 *     x0, y0, z0,
                 *     x1, y1, z1,
                 *     ...
                 *     ],
                 */

                foreach (var pt in nurbspline.CtrlPoints)
                {
                    jarray.Add(pt.X);
                    jarray.Add(pt.Y);
                    jarray.Add(pt.Z);
                }

                jobject.Add(s_Ctrlpoint, jarray);
            }

            {
                /*
                 * weights:[
                 *     0.0, 1.0, 2.5, ...
                 * ],
                 */
                jarray = new JArray();
                foreach (var pt in nurbspline.Weights)
                {
                    jarray.Add(pt);
                }
                jobject.Add(s_Weight, jarray);
            }

            {
                /* knots:[
                 *     0.0, 1.0, 1.5, ...
                 * ],
                 */
                jarray = new JArray();
                foreach (var knots in nurbspline.Knots)
                {
                    jarray.Add(knots);
                }
                jobject.Add(s_Knot, jarray);
            }
            jobject.Add(s_Degree, nurbspline.Degree);
            return jobject;
        }

        private JObject GetEllipse(Ellipse ellipse)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "ellipse");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(ellipse.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                /*
                 * coord:[x, y, z]
                 */

                JArray jarray = new JArray() { ellipse.Center.X, ellipse.Center.Y, ellipse.Center.Z };
                jobject.Add(s_Coord, jarray);
            }

            /*
             * "semi-majoraxis":
             *
             * "semi-minoraxis":
             */
            jobject.Add(s_SMinAxis, ellipse.RadiusX);//Semi-minoraxis
            jobject.Add(s_SMajAxis, ellipse.RadiusY);//Semi-majoraxis

            return jobject;
        }

        /// <summary>
        /// Endpoint 0 is the start and 1 the end, so a line from (0,0,0) to (10,5,0) gives coord
        /// [0, 0, 0, 10, 5, 0].
        /// </summary>
        private JObject GetLine(Line line)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "line");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(line.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                /*
                 * coord:[sx, sy, sz, ex, ey, ez]
                 */

                XYZ start = line.GetEndPoint(0);
                XYZ end = line.GetEndPoint(1);

                JArray jarray = new JArray() { start.X, start.Y, start.Z, end.X, end.Y, end.Z };
                jobject.Add(s_Coord, jarray);
            }

            return jobject;
        }

        /// <summary>
        /// Vertices are written in GetCoordinates order as x, y, z triples, so a polyline of n
        /// points yields 3n numbers.
        /// </summary>
        private JObject GetPolyline(PolyLine polyline)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "polyline");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(polyline.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                //实例polyline："coord":{ 0, 0, 0, 100, 100, 0, 1000, 100, 0}
                //x1:0, y1: 0, z1: 0, x2: 100, y2: 100, z2: 0, x3: 1000, y3: 100, z3: 0

                IList<XYZ> ePoint = polyline.GetCoordinates();
                JArray jInfo = new JArray();

                foreach (XYZ iPoint in ePoint)
                {
                    jInfo.Add(iPoint.X);
                    jInfo.Add(iPoint.Y);
                    jInfo.Add(iPoint.Z);
                }
                jobject.Add(s_Coord, jInfo);
            }

            return jobject;
        }

        /// <summary>
        /// Used only for unbound arcs; it stores the radius under the same "semi-axis" key that
        /// GetArc uses.
        /// </summary>
        private JObject GetCircle(Arc circle)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "circle");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(circle.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                /*
                 * coord:[x, y, z]
                 */
                JArray jarray = new JArray() { circle.Center.X, circle.Center.Y, circle.Center.Z };
                jobject.Add(s_Coord, jarray);
            }

            //"semi-axis":39
            jobject.Add(s_SAxis, circle.Radius);


            return jobject;
        }

        /// <summary>
        /// Both angles run counter-clockwise seen from above, from the arc's X axis, in the range
        /// 0..2π; the "clockwise" flag tells which way the arc runs from start to end.
        /// </summary>
        private JObject GetArc(Arc arc)
        {
            JObject jobject = new JObject();
            jobject.Add(s_Type, "arc");
            {
                /*
                 * layer:
                 */

                string name = GetLayerName(arc.GraphicsStyleId);
                if (!string.IsNullOrEmpty(name))
                    jobject.Add(s_Layer, name);
            }

            {
                /*
                 * coord:[x, y, z]
                 */
                JArray jarray = new JArray() { arc.Center.X, arc.Center.Y, arc.Center.Z };
                jobject.Add(s_Coord, jarray);
            }

            {
                /* "semi-axis":,
                 * "startangle":,
                 * "endangle":,
                 * "clockwise":,
                 */

                jobject.Add(s_SAxis, arc.Radius);

                // For centre (0,0,0), XDirection (1,0,0) and start point (0,1,0), the start angle
                // is π/2. AngleOnPlaneTo measures about world Z, not about the arc's own normal.
                XYZ startpoint = arc.GetEndPoint(0);
                // Measured at the centre, from the arc's X axis to the offset of the end point.
                double angle = arc.XDirection.AngleOnPlaneTo(startpoint - arc.Center, XYZ.BasisZ);
                jobject.Add(s_StartAngle, angle);

                XYZ endpoint = arc.GetEndPoint(1);
                angle = arc.XDirection.AngleOnPlaneTo(endpoint - arc.Center, XYZ.BasisZ);
                jobject.Add(s_EndAngle, angle);

                {
                    // For example, a normal of (0,0,-1) gives true and (0,0,1) gives false; a
                    // normal with Z exactly 0, as for an arc in a vertical plane, also gives
                    // false.
                    bool blClockwise = false;

                    // The arc runs from start to end counter-clockwise around its normal, so seen
                    // from above it runs clockwise when the normal points down.
                    if (arc.Normal.Z < 0)
                        blClockwise = true;

                    jobject.Add(s_Clockwise, blClockwise);
                }
            }

            return jobject;
        }

        /// <summary>
        /// Returns null, so DealGeoInstance adds no record for solids and m_Id does not advance.
        /// </summary>
        private JObject GetSolid(Solid solid)
        {
            return null;
        }
    }
}
