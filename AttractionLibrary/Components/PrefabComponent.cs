/*
 * An Artemis component whose only data is the string Base.
 */
using Artemis;

namespace AttractionLibrary.Components
{
    public class PrefabComponent : Component
    {
        public string Base { get; set; }
    }
}
