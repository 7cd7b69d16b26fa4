using Artemis;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// Marks an entity whose animation follows its state; it holds no data of its own.
    /// </summary>
    public class StateAnimationComponent : Component
    {
    }
}
