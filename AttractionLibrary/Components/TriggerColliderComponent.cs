/*
 * Adds a tag to TriggerComponent, plus three flags that choose whether contact, entering or
 * exiting activates it.
 */
using Artemis;

namespace AttractionLibrary.Components
    {
    public class TriggerColliderComponent : TriggerComponent
        {
        public string CollidableTag { get; set; }
        public bool ActivateOnContact { get; set; }
        public bool ActivateOnEnter { get; set; }
        public bool ActivateOnExit { get; set; }
        }
    }
