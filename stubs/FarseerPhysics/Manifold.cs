// Stand-in for Farseer Physics: the contact manifold, here always one point taken from the overlap of the two fixtures.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public struct ManifoldPoint
    {
        // Contact point relative to the position of fixture A's body.
        public Vector2 LocalPoint;
    }

    public struct Manifold
    {
        // Unit normal pointing from fixture A towards fixture B.
        public Vector2 LocalNormal;
        public int PointCount;
        public ManifoldPoint[] Points;
    }
}
