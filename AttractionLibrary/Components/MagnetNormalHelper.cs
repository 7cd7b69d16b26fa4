using FarseerPhysics.Dynamics;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// The contact normal on one axis and the fixture it came from.
    /// </summary>
    public struct MagnetNormalHelper
    {
        /// <summary>
        /// In a new struct these fields are 0 and null.
        /// </summary>
        public float _normal;
        public Fixture _fix;
    }
}
