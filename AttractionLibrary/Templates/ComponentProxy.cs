using Artemis;

namespace AttractionLibrary.Templates
{
    /// <summary>
    /// Stands for a component of type T that a template holds.
    /// </summary>
    public class ComponentProxy<T> : Component where T : Component
    {
    }
}
