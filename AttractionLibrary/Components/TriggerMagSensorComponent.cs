/*
 * Adds current and full charge counts to the base trigger.
 */
using Artemis;

namespace AttractionLibrary.Components
    {
    public class TriggerMagSensorComponent : TriggerComponent
        {
        public long CurrentCharge { get; set; }
        public long FullCharge { get; set; }
        }
    }
