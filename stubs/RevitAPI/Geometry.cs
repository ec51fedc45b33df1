// Stand-in for the Revit API (Autodesk.Revit.DB geometry): plain vector math and planar faces,
// written from what BelroVio calls. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Vector, transform and geometry math for models made of flat faces. XYZ and Transform do the
    /// arithmetic. Every GeometryObject returns a moved copy through TransformedBy, which keeps the
    /// graphics style while the subclass's Transformed builds the new shape. A GeometryInstance
    /// moved this way composes the transforms instead of moving its symbol geometry. PlanarFace
    /// builds its frame from its first three corners, fans itself into triangles and projects
    /// points into its (u, v) frame. Solid collects faces and counts each corner-to-corner edge
    /// once, in either direction.
    /// </summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
        public static XYZ operator *(double s, XYZ a) => a * s;

        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));

        /// <summary>The unit vector; a zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double length = GetLength();
            return length < 1e-12 ? Zero : this * (1 / length);
        }

        /// <summary>The unsigned angle between the two vectors, from 0 to π.</summary>
        public double AngleTo(XYZ o) => Math.Atan2(CrossProduct(o).GetLength(), DotProduct(o));

        /// <summary>The angle from this vector to the other, both projected onto the plane of normal, counter-clockwise around normal, from 0 to 2π.</summary>
        public double AngleOnPlaneTo(XYZ o, XYZ normal)
        {
            XYZ n = normal.Normalize(), a = this - n * n.DotProduct(this), b = o - n * n.DotProduct(o);
            double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public bool IsAlmostEqualTo(XYZ o) => (this - o).GetLength() < 1e-9;
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ offset) => new Transform { Origin = offset };

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        /// <summary>This transform applied after the right one: (this * right).OfPoint(p) = this.OfPoint(right.OfPoint(p)).</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ)
        };
    }

    public class IntersectionResult
    {
        public UV UVPoint { get; internal set; }
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;

        /// <summary>A copy moved by the transform, with the same graphics style.</summary>
        internal GeometryObject TransformedBy(Transform transform)
        {
            GeometryObject copy = Transformed(transform);
            copy.GraphicsStyleId = GraphicsStyleId;
            return copy;
        }

        protected abstract GeometryObject Transformed(Transform transform);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_objects;
        public GeometryElement(params GeometryObject[] objects) { m_objects = objects.ToList(); }
        protected override GeometryObject Transformed(Transform transform) => new GeometryElement(m_objects.Select(o => o.TransformedBy(transform)).ToArray());
        public IEnumerator<GeometryObject> GetEnumerator() => m_objects.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A symbol's geometry placed by a transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            SymbolGeometry = symbolGeometry;
            Transform = transform;
        }
        public GeometryElement SymbolGeometry { get; }
        public Transform Transform { get; }
        /// <summary>The symbol's geometry placed by Transform, in the space that holds this instance.</summary>
        public GeometryElement GetInstanceGeometry() => (GeometryElement)SymbolGeometry.TransformedBy(Transform);
        protected override GeometryObject Transformed(Transform transform) => new GeometryInstance(SymbolGeometry, transform.Multiply(Transform));
    }

    public class Point : GeometryObject
    {
        public XYZ Coord { get; private set; }
        public static Point Create(XYZ coord) => new Point { Coord = coord };
        protected override GeometryObject Transformed(Transform transform) => Create(transform.OfPoint(Coord));
    }

    public class PolyLine : GeometryObject
    {
        private IList<XYZ> m_points;
        public static PolyLine Create(IList<XYZ> points) => new PolyLine { m_points = points.ToList() };
        public IList<XYZ> GetCoordinates() => m_points.ToList();
        protected override GeometryObject Transformed(Transform transform) => Create(m_points.Select(transform.OfPoint).ToList());
    }

    public abstract class Curve : GeometryObject
    {
        public bool IsBound { get; protected set; } = true;
        /// <summary>
        /// Only the flag changes here, and GetEndPoint still returns the stored points. Revit's
        /// GetEndPoint throws on an unbound curve.
        /// </summary>
        public void MakeUnbound() { IsBound = false; }
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private XYZ m_start, m_end;

        public static Line CreateBound(XYZ start, XYZ end) => new Line { m_start = start, m_end = end };

        public override XYZ GetEndPoint(int index) => index == 0 ? m_start : m_end;
        protected override GeometryObject Transformed(Transform transform) => new Line { m_start = transform.OfPoint(m_start), m_end = transform.OfPoint(m_end), IsBound = IsBound };
    }

    /// <summary>A circular arc from StartAngle to EndAngle, measured from XDirection towards YDirection.</summary>
    public class Arc : Curve
    {
        public XYZ Center { get; private set; }
        public double Radius { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        /// <summary>The arc runs counter-clockwise around it from start to end.</summary>
        public XYZ Normal => XDirection.CrossProduct(YDirection);
        private double m_start, m_end;

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
            => new Arc { Center = center, Radius = radius, m_start = startAngle, m_end = endAngle, XDirection = xAxis.Normalize(), YDirection = yAxis.Normalize() };

        public override XYZ GetEndPoint(int index)
        {
            double angle = index == 0 ? m_start : m_end;
            return Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
        }

        protected override GeometryObject Transformed(Transform transform)
            => new Arc { Center = transform.OfPoint(Center), Radius = Radius, m_start = m_start, m_end = m_end, XDirection = transform.OfVector(XDirection), YDirection = transform.OfVector(YDirection), IsBound = IsBound };
    }

    public class Ellipse : Curve
    {
        public XYZ Center { get; private set; }
        public double RadiusX { get; private set; }
        public double RadiusY { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        private double m_start, m_end;

        public static Ellipse CreateCurve(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
            => new Ellipse { Center = center, RadiusX = radiusX, RadiusY = radiusY, XDirection = xAxis.Normalize(), YDirection = yAxis.Normalize(), m_start = startParameter, m_end = endParameter };

        public override XYZ GetEndPoint(int index)
        {
            double t = index == 0 ? m_start : m_end;
            return Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t));
        }

        protected override GeometryObject Transformed(Transform transform)
            => CreateCurve(transform.OfPoint(Center), RadiusX, RadiusY, transform.OfVector(XDirection), transform.OfVector(YDirection), m_start, m_end);
    }

    public class DoubleArray : List<double>
    {
        public DoubleArray() { }
        public DoubleArray(IEnumerable<double> values) : base(values) { }
    }

    /// <summary>A clamped NURBS curve: it starts at its first control point and ends at its last.</summary>
    public class NurbSpline : Curve
    {
        public int Degree { get; private set; }
        public IList<XYZ> CtrlPoints { get; private set; }
        public DoubleArray Weights { get; private set; }
        public DoubleArray Knots { get; private set; }

        public static NurbSpline CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints, IList<double> weights)
            => new NurbSpline { Degree = degree, Knots = new DoubleArray(knots), CtrlPoints = controlPoints.ToList(), Weights = new DoubleArray(weights) };

        public override XYZ GetEndPoint(int index) => index == 0 ? CtrlPoints[0] : CtrlPoints[CtrlPoints.Count - 1];
        protected override GeometryObject Transformed(Transform transform) => CreateCurve(Degree, Knots, CtrlPoints.Select(transform.OfPoint).ToList(), Weights);
    }

    /// <summary>An edge of no known shape; moving it changes nothing the stand-in holds.</summary>
    public class Edge : GeometryObject
    {
        protected override GeometryObject Transformed(Transform transform) => new Edge();
    }

    public class EdgeArray : List<Edge>
    {
        public int Size => Count;
    }

    public class FaceArray : List<Face>
    {
        public int Size => Count;
    }

    public class MeshTriangle
    {
        private readonly Mesh m_mesh;
        private readonly int[] m_indices;
        internal MeshTriangle(Mesh mesh, int[] indices) { m_mesh = mesh; m_indices = indices; }
        public uint get_Index(int index) => (uint)m_indices[index];
        public XYZ get_Vertex(int index) => m_mesh.Vertices[m_indices[index]];
    }

    public class Mesh
    {
        internal Mesh(IList<XYZ> vertices, IList<int[]> triangles) { Vertices = vertices; m_triangles = triangles; }
        private readonly IList<int[]> m_triangles;
        public IList<XYZ> Vertices { get; }
        public int NumTriangles => m_triangles.Count;
        public MeshTriangle get_Triangle(int index) => new MeshTriangle(this, m_triangles[index]);
    }

    public abstract class Face : GeometryObject
    {
        public ElementId MaterialElementId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The corners of the face, in order; the solid counts its edges from them.</summary>
        internal abstract IList<XYZ> Boundary { get; }
        public abstract Mesh Triangulate(double levelOfDetail);
        /// <summary>The face's parameters of the nearest point, or null when that point lies off the face.</summary>
        public abstract IntersectionResult Project(XYZ point);
        public abstract XYZ ComputeNormal(UV point);
    }

    /// <summary>A flat convex polygon, its corners given counter-clockwise around its normal.</summary>
    public class PlanarFace : Face
    {
        private readonly List<XYZ> m_corners;

        /// <summary>
        /// Revit has no public constructor for PlanarFace or Solid, and faces come only from
        /// element geometry. Here they are built directly from corner points.
        /// </summary>
        public PlanarFace(IList<XYZ> corners, ElementId materialId)
        {
            m_corners = corners.ToList();
            MaterialElementId = materialId;
            Origin = m_corners[0];
            XVector = (m_corners[1] - Origin).Normalize();
            FaceNormal = XVector.CrossProduct(m_corners[2] - Origin).Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }

        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal { get; }
        internal override IList<XYZ> Boundary => m_corners;

        public override XYZ ComputeNormal(UV point) => FaceNormal;
        protected override GeometryObject Transformed(Transform transform) => new PlanarFace(m_corners.Select(transform.OfPoint).ToList(), MaterialElementId);

        /// <summary>A fan from the first corner: n corners give n - 2 triangles over the same n vertices.</summary>
        public override Mesh Triangulate(double levelOfDetail)
        {
            // levelOfDetail is ignored in this stub, unlike Revit, where its value from 0 to 1
            // sets how finely the face is tessellated.
            var triangles = new List<int[]>();
            for (int i = 1; i + 1 < m_corners.Count; i++) triangles.Add(new[] { 0, i, i + 1 });
            return new Mesh(m_corners, triangles);
        }

        public override IntersectionResult Project(XYZ point)
        {
            XYZ offset = point - Origin;
            UV uv = new UV(offset.DotProduct(XVector), offset.DotProduct(YVector));
            for (int i = 0; i < m_corners.Count; i++)
            {
                XYZ a = m_corners[i] - Origin, b = m_corners[(i + 1) % m_corners.Count] - Origin;
                double au = a.DotProduct(XVector), av = a.DotProduct(YVector);
                double bu = b.DotProduct(XVector), bv = b.DotProduct(YVector);
                if ((bu - au) * (uv.V - av) - (bv - av) * (uv.U - au) < -1e-9) return null;
            }
            return new IntersectionResult { UVPoint = uv };
        }
    }

    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces)
        {
            Faces = new FaceArray();
            Faces.AddRange(faces);
            var edges = new List<XYZ[]>();
            foreach (Face face in Faces)
            {
                for (int i = 0; i < face.Boundary.Count; i++)
                {
                    XYZ a = face.Boundary[i], b = face.Boundary[(i + 1) % face.Boundary.Count];
                    if (!edges.Any(e => (e[0].IsAlmostEqualTo(a) && e[1].IsAlmostEqualTo(b)) || (e[0].IsAlmostEqualTo(b) && e[1].IsAlmostEqualTo(a))))
                        edges.Add(new[] { a, b });
                }
            }
            Edges = new EdgeArray();
            // Each distinct edge becomes an empty Edge here. Revit's edges give their curve
            // through AsCurve and the faces they join through GetFace.
            Edges.AddRange(edges.Select(e => new Edge()));
        }
        public FaceArray Faces { get; }
        public EdgeArray Edges { get; }
        protected override GeometryObject Transformed(Transform transform) => new Solid(Faces.Select(f => (Face)f.TransformedBy(transform)));
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }
}
