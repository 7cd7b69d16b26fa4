// Stand-in for Farseer Physics: FarseerPhysics.Common helpers (a vertex list, a rectangle builder, a hash set).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices() { }

        public Vertices(int capacity) : base(capacity) { }
    }

    public static class PolygonTools
    {
        // A box centred on the origin, corners listed clockwise on screen (y grows downward).
        public static Vertices CreateRectangle(float halfWidth, float halfHeight)
        {
            Vertices v = new Vertices(4);
            v.Add(new Vector2(-halfWidth, -halfHeight));
            v.Add(new Vector2(halfWidth, -halfHeight));
            v.Add(new Vector2(halfWidth, halfHeight));
            v.Add(new Vector2(-halfWidth, halfHeight));
            return v;
        }
    }

    // The game uses Add (true when new), Remove, Count and LINQ on it.
    public class HashSet<T> : System.Collections.Generic.HashSet<T>
    {
    }
}
