using Artemis;
using Artemis.Extensions;

namespace AttractionLibrary.Components
    {
    public class TriggerTimerComponent : TriggerComponent
        {
        public long InitialMilliseconds { get; set; }
        public long MillisecondsLeft { get; set; }
        }
    }
