/*
 * Adds a starting millisecond count and the milliseconds remaining to a trigger.
 */
using Artemis;

namespace AttractionLibrary.Components
    {
    public class TriggerTimerComponent : TriggerComponent
        {
        public long InitialMilliseconds { get; set; }
        public long MillisecondsLeft { get; set; }
        }
    }
