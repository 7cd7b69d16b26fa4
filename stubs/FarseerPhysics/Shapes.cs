// Stand-in for Farseer Physics: the shapes the game builds (polygon, circle, edge), with their area and world bounds.
using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Circle,
        Edge,
        Polygon
    }

    public abstract class Shape
    {
        internal float Density;

        protected Shape(ShapeType type, float density)
        {
            ShapeType = type;
            Density = density;
        }

        public ShapeType ShapeType { get; private set; }

        // True when both shapes are of the same type with the same geometry.
        public abstract bool CompareTo(Shape other);

        internal abstract float Area { get; }

        // Axis-aligned bounds of the shape placed at a body's position and rotation.
        internal abstract void GetBounds(Vector2 position, float rotation, out Vector2 min, out Vector2 max);

        internal static Vector2 Place(Vector2 local, Vector2 position, float rotation)
        {
            if (rotation == 0f)
                return local + position;
            float c = (float)Math.Cos(rotation), s = (float)Math.Sin(rotation);
            return new Vector2(local.X * c - local.Y * s + position.X, local.X * s + local.Y * c + position.Y);
        }
    }

    public class PolygonShape : Shape
    {
        /// <summary>
        /// The vertices are kept as given, while Farseer's PolygonShape also computes edge normals
        /// and a centroid from them.
        /// </summary>
        public PolygonShape(Vertices vertices, float density) : base(ShapeType.Polygon, density)
        {
            Vertices = new Vertices(vertices.Count);
            Vertices.AddRange(vertices);
        }

        public Vertices Vertices { get; private set; }

        public override bool CompareTo(Shape other)
        {
            PolygonShape p = other as PolygonShape;
            if (p == null || p.Vertices.Count != Vertices.Count)
                return false;
            for (int i = 0; i < Vertices.Count; i++)
                if (Vertices[i] != p.Vertices[i])
                    return false;
            return true;
        }

        internal override float Area
        {
            get
            {
                float twice = 0f;
                for (int i = 0; i < Vertices.Count; i++)
                {
                    Vector2 a = Vertices[i], b = Vertices[(i + 1) % Vertices.Count];
                    twice += a.X * b.Y - b.X * a.Y;
                }
                return Math.Abs(twice) * 0.5f;
            }
        }

        /// <summary>
        /// These bounds are exact, while Farseer widens a polygon's bounds by its small skin
        /// radius, Settings.PolygonRadius.
        /// </summary>
        internal override void GetBounds(Vector2 position, float rotation, out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue);
            max = new Vector2(float.MinValue);
            foreach (Vector2 v in Vertices)
            {
                Vector2 w = Place(v, position, rotation);
                min = Vector2.Min(min, w);
                max = Vector2.Max(max, w);
            }
            if (Vertices.Count == 0)
                min = max = position;
        }
    }

    /// <summary>
    /// This circle is always centred on its body, while Farseer's CircleShape has a Position
    /// offset, which its CompareTo also compares.
    /// </summary>
    public class CircleShape : Shape
    {
        public float Radius;

        public CircleShape(float radius, float density) : base(ShapeType.Circle, density)
        {
            Radius = radius;
        }

        public override bool CompareTo(Shape other)
        {
            CircleShape c = other as CircleShape;
            return c != null && c.Radius == Radius;
        }

        internal override float Area
        {
            get { return MathHelper.Pi * Radius * Radius; }
        }

        internal override void GetBounds(Vector2 position, float rotation, out Vector2 min, out Vector2 max)
        {
            min = position - new Vector2(Radius);
            max = position + new Vector2(Radius);
        }
    }

    public class EdgeShape : Shape
    {
        internal Vector2 Vertex1, Vertex2;

        public EdgeShape(Vector2 start, Vector2 end) : base(ShapeType.Edge, 0f)
        {
            Vertex1 = start;
            Vertex2 = end;
        }

        public override bool CompareTo(Shape other)
        {
            EdgeShape e = other as EdgeShape;
            return e != null && e.Vertex1 == Vertex1 && e.Vertex2 == Vertex2;
        }

        internal override float Area
        {
            get { return 0f; }
        }

        internal override void GetBounds(Vector2 position, float rotation, out Vector2 min, out Vector2 max)
        {
            Vector2 a = Place(Vertex1, position, rotation), b = Place(Vertex2, position, rotation);
            min = Vector2.Min(a, b);
            max = Vector2.Max(a, b);
        }
    }
}
