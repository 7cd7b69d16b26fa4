using Artemis;
using Artemis.Extensions;

namespace AttractionLibrary.Components
    {
    public class TriggerMagSensorComponent : TriggerComponent
        {
        public long CurrentCharge { get; set; }
        public long FullCharge { get; set; }
        }
    }
