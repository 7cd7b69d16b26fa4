/*
 * Entity component holding one flag that records whether it is targeted.
 */
using Artemis;

namespace AttractionLibrary.Components
{
    internal class HighLightComponent : Component
    {
        public bool Targeted { get; set; }
    }
}
