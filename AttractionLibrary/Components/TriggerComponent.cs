/*
 * Describes level triggers. Each TriggerComponent holds an ordered list of TriggerAction records
 * and a three-step state. Activate moves the state from Disabled to Awaiting, Trigger moves it
 * from Awaiting to Triggered, and Deactivate returns it to Disabled from any state. Subclasses add
 * only their own data. Both classes define value equality through overloaded == and !=, and Equals
 * defers to ==.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Artemis;

namespace AttractionLibrary.Components
    {
    public class TriggerAction
        {
        public TRIGGERACTION Action { get; set; }
        public string TargetTag { get; set; }
        public string TargetGraphic { get; set; }
        public Microsoft.Xna.Framework.Vector2 TargetPosition { get; set; }
        public int TargetVelocityX { get; set; }
        public int TargetVelocityY { get; set; }
        public float AttractMagnetStrength { get; set; }
        public float RepelMagnetStrength { get; set; }
        public float ZoomFactor { get; set; }
        public Microsoft.Xna.Framework.Vector2 CameraOffset { get; set; }
        public Microsoft.Xna.Framework.Vector2 AccelerationDirection { get; set; }
        public string PopUpText { get; set; }
        public string PopUpGraphic { get; set; }

        /// <summary>
        /// This is a shallow copy. Every property is a value type or an immutable string, so the
        /// copy shares nothing mutable with the original.
        /// </summary>
        public static TriggerAction MemberwiseClone(TriggerAction old)
            {
            return ((TriggerAction)old.MemberwiseClone());
            }

        public override bool Equals(Object obj)
            {
            if (obj == null || !(obj is TriggerAction))
                {
                return false;
                }

            return this == obj as TriggerAction;
            }

        public static bool operator == (TriggerAction a, TriggerAction b)
            {
            if (ReferenceEquals(a, b))
                return true;

            if ((Object)a == null || (Object)b == null)
                return false;

            // All thirteen properties are compared, and floats and vectors use exact equality, so
            // values that differ only by rounding are unequal.
            return (a.AccelerationDirection == b.AccelerationDirection) &&
                    (a.Action == b.Action) &&
                    (a.AttractMagnetStrength == b.AttractMagnetStrength) &&
                    (a.CameraOffset == b.CameraOffset) &&
                    (a.PopUpGraphic == b.PopUpGraphic) &&
                    (a.PopUpText == b.PopUpText) &&
                    (a.RepelMagnetStrength == b.RepelMagnetStrength) &&
                    (a.TargetGraphic == b.TargetGraphic) &&
                    (a.TargetPosition == b.TargetPosition) &&
                    (a.TargetTag == b.TargetTag) &&
                    (a.TargetVelocityX == b.TargetVelocityX) &&
                    (a.TargetVelocityY == b.TargetVelocityY) &&
                    (a.ZoomFactor == b.ZoomFactor);
            }

        public static bool operator != (TriggerAction a, TriggerAction b)
            {
            return !(a == b);
            }
        }

    public abstract class TriggerComponent : Component
        {
        public bool IsRecurring { get; set; }
        private List<TriggerAction> _actions = 
            new List<TriggerAction>();
        /// <summary>
        /// The list itself can't be replaced, but callers add and remove actions on it directly.
        /// </summary>
        public List<TriggerAction> Actions
            {
            get { return _actions; }
            } // end property Actions
        /// <summary>
        /// Defaults to Disabled, the enum's first value, so a new trigger is inactive until
        /// Activate is called.
        /// </summary>
        private TRIGGERSTATE _state;

        /// <summary>
        /// True for both Awaiting and Triggered.
        /// </summary>
        public bool IsActive()
            {
            return (_state != TRIGGERSTATE.Disabled);
            }

        public bool WasTriggered()
            {
            return (_state == TRIGGERSTATE.Triggered);
            }

        public void Activate()
            {
            _state = TRIGGERSTATE.Awaiting;
            }

        public void Deactivate()
            {
            _state = TRIGGERSTATE.Disabled;
            }

        /// <summary>
        /// Only an Awaiting trigger moves to Triggered, and calls in the Disabled or Triggered
        /// state are ignored. A trigger must be activated again before it can fire again.
        /// </summary>
        public void Trigger()
            {
            if (_state == TRIGGERSTATE.Awaiting)
                _state = TRIGGERSTATE.Triggered;
            }

        public override bool Equals(Object obj)
            {
            if (obj == null || !(obj is TriggerComponent))
                {
                return false;
                }

            return this == obj as TriggerComponent;
            }

        /// <summary>
        /// Actions must match pairwise in order, so the same actions in a different order are
        /// unequal. Subclass fields such as timer or charge values are not compared, so triggers of
        /// different subclasses can compare equal.
        /// </summary>
        public static bool operator == (TriggerComponent a, TriggerComponent b)
            {
            if (ReferenceEquals(a, b))
                return true;

            if ((Object)a == null || (Object)b == null)
                return false;

            if (a.Actions.Count != b.Actions.Count)
                return false;

            for (int i = 0; i < a.Actions.Count; i++)
                {
                if (a.Actions[i] != b.Actions[i])
                    return false;
                }

            // then compare state and recurrence 
            return (a._state == b._state) &&
                   (a.IsRecurring == b.IsRecurring);
            }

        public static bool operator != (TriggerComponent a, TriggerComponent b)
            {
            return !(a == b);
            }
        }
    }
