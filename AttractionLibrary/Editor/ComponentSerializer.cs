/*
 * Converts Artemis components between live objects and XML elements for the editor. Deserialize
 * picks a create method from the element's local name. That method builds the component, reads
 * optional attributes with invariant-culture parsing and fallback defaults, and attaches the
 * result to the entity when one is given. Serialize goes the other way: it appends a child element
 * named after the component's runtime type, so the same name routes the element back into
 * Deserialize's switch. Model, animation, sprite and tile lookups go through the shared static
 * SpriteManager. Trigger actions that use xDist/yDist read the entity's PhysicsComponent, so the
 * physics element has to be deserialized earlier for the same entity.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;

using Artemis;
using AttractionLibrary.Components;

namespace AttractionLibrary.Editor
{
    /// <summary>
    /// Contains all the methods to load and save Artemis components as XML.
    /// </summary>
    public static class ComponentSerializer
    {
        #region Class members

        /// <summary>
        /// Shared by every call. createModelComponent, createAnimationComponent and
        /// createTileArrayComponent dereference it directly, so it must be assigned through the
        /// SpriteManager property before those elements are read. In createSpriteComponent the
        /// lookup sits inside a try, so there a missing manager only leaves the sprite unset.
        /// </summary>
        private static SpriteManager _spriteManager;
        private static EntityWorld _entityWorld;

        /// <summary>
        /// Exposed so others can set the SpriteManager after creation.
        /// </summary>
        public static SpriteManager SpriteManager
        {
            get
            {
                return _spriteManager;
            }
            set
            {
                _spriteManager = value;
            }
        }

        /// <summary>
        /// Exposed so others can set the EntityWorld after creation.
        /// </summary>
        public static EntityWorld EntityWorld
        {
            get
            {
                return _entityWorld;
            }
            set
            {
                _entityWorld = value;
            }
        }
        #endregion

        #region Deserialization
        /// <summary>
        /// Calls the correct method to initialize the component given from XML representation.
        /// </summary>
        /// <param name="element">XML element holding component data.</param>
        /// <param name="entity">Optional Entity to create attach the component to.</param>
        /// <returns>Component of Class type specified.</returns>
        public static Artemis.Component Deserialize(XElement element, Entity entity)
        {
            // Stays null for a StateAnimationComponent element, whose case only breaks, so the
            // caller receives null for that element.
            Artemis.Component result = null;

            // Matching uses LocalName, so a namespace on the element does not change which method
            // runs. The case labels are the class names that Serialize writes as element names,
            // which is what lets saved output load again.
            switch (element.Name.LocalName)
            {
                case "MagnetComponent":
                    result = createMagnetComponent(element, entity);
                    break;
                case "PhysicsComponent":
                    result = createPhysicsComponent(element, entity);
                    break;
                case "PlayerInputComponent":
                    result = createPlayerInputComponent(element, entity);
                    break;
                case "LineBatchComponent":
                    result = createLineBatchComponent(element, entity);
                    break;
                case "SpriteComponent":
                    result = createSpriteComponent(element, entity);
                    break;
                case "AnimationComponent":
                    result = createAnimationComponent(element, entity);
                    break;
                case "MovementComponent":
                    result = createMovementComponent(element, entity);
                    break;
                case "TileArrayComponent":
                    result = createTileArrayComponent(element, entity);
                    break;
                case "TriggerComponent":
                    // The base trigger type has no create method of its own. Only the timer,
                    // magnetic sensor and collider subtypes are built, each through
                    // createTriggerComponent.
                    throw new Exception("Improper deserialise: Cannot create instance of the abstract class TriggerComponent.");
                case "TriggerTimerComponent":
                    result = createTriggerTimerComponent(element, entity);
                    break;
                case "TriggerMagSensorComponent":
                    result = createTriggerMagSensorComponent(element, entity);
                    break;
                case "TriggerColliderComponent":
                    result = createTriggerColliderComponent(element, entity);
                    break;
                case "ModelComponent":
                    result = createModelComponent(element, entity);
                    break;
                case "ParticleComponent":
                    result = createParticleComponent(element, entity);
                    break;
                case "StickyComponent":
                    result = createStickyComponent(element, entity);
                    break;
                case "StateAnimationComponent":
                    break;
                default:
                    // Any other name, including a differently cased one, throws rather than being
                    // skipped. One unrecognized element therefore stops the caller's load unless
                    // the caller catches the exception.
                    throw new NotImplementedException("Tried to deserialise unknown component " + element.Name + ".");
            }

            return result;
        }

        /// <summary>
        /// No attributes are read, which matches serializeStickyComponent writing an element with
        /// nothing but its name.
        /// </summary>
        private static Artemis.Component createStickyComponent(XElement element, Entity entity)
        {
            var component = new StickyComponent();
            if (entity != null)
            {
                entity.AddComponent(component);
            }

            return component;
        }

        /// <summary>
        /// Builds one TriggerAction per action child, in document order, and appends each to
        /// trigger.Actions. A missing or empty attribute falls back to DoNothing, an empty string
        /// or zero. This mirrors serializeAction, which leaves out zero and empty values, so
        /// omitted data reloads to the same defaults. A null trigger makes the method do nothing.
        /// </summary>
        private static void loadTriggerActions(XElement element, Entity entity, TriggerComponent trigger)
        {
            // Load the actions.
            if (trigger != null)
            {
                foreach (var actionElement in element.Elements("action"))
                {
                    var action = new TriggerAction();

                    var actionAtt = actionElement.Attribute("action");
                    if (actionAtt != null && actionAtt.Value != string.Empty)
                    {
                        // The text is the enum value's name, as serializeAction writes it through
                        // the enum's ToString. EnumTools.Parse turns that name back into the
                        // value.
                        action.Action = EnumTools.Parse<TRIGGERACTION>(actionAtt.Value);
                    }
                    else
                    {
                        action.Action = TRIGGERACTION.DoNothing;
                    }

                    var tagAtt = actionElement.Attribute("targetTag");
                    if (tagAtt != null && tagAtt.Value != string.Empty)
                    {
                        action.TargetTag = tagAtt.Value;
                    }
                    else
                    {
                        action.TargetTag = string.Empty;
                    }

                    var graphicAtt = actionElement.Attribute("targetGraphic");
                    if (graphicAtt != null && graphicAtt.Value != string.Empty)
                    {
                        action.TargetGraphic = graphicAtt.Value;
                    }
                    else
                    {
                        action.TargetGraphic = string.Empty;
                    }

                    // xDist/yDist are offsets from the body's current position. They only apply
                    // when the entity is non-null, already carries a PhysicsComponent, and both
                    // attributes are present and non-empty. Example: a body at (100, 50) with
                    // xDist=10 and yDist=-5 gives a target position of (110, 45).
                    if (entity != null)
                    {
                        var physicsComponent = entity.GetComponent<PhysicsComponent>();
                        if (physicsComponent != null)
                        {
                            var xDist = actionElement.Attribute("xDist");
                            var yDist = actionElement.Attribute("yDist");
                            if (xDist != null && xDist.Value != string.Empty && yDist != null && yDist.Value != string.Empty)
                            {
                                action.TargetPosition = physicsComponent.Position + new Vector2(float.Parse(xDist.Value, CultureInfo.InvariantCulture), float.Parse(yDist.Value, CultureInfo.InvariantCulture));
                            }
                        }
                    }

                    var xVelAtt = actionElement.Attribute("xVelocity");
                    if (xVelAtt != null && xVelAtt.Value != string.Empty)
                    {
                        // Velocities are parsed as integers, so a value such as 2.5 makes
                        // int.Parse throw a FormatException.
                        action.TargetVelocityX = int.Parse(xVelAtt.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        action.TargetVelocityX = 0;
                    }

                    var yVelAtt = actionElement.Attribute("yVelocity");
                    if (yVelAtt != null && yVelAtt.Value != string.Empty)
                    {
                        action.TargetVelocityY = int.Parse(yVelAtt.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        action.TargetVelocityY = 0;
                    }

                    // Two spellings are accepted. The first spelling wins when both are present,
                    // and serializeAction writes the second spelling.
                    var attractMagnetStrengthAtt = actionElement.Attribute("attractMagnetStregnth") ?? actionElement.Attribute("attractMagnetStrength");
                    if (attractMagnetStrengthAtt != null && attractMagnetStrengthAtt.Value != string.Empty)
                    {
                        action.AttractMagnetStrength = float.Parse(attractMagnetStrengthAtt.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        action.AttractMagnetStrength = 0f;
                    }

                    var repelMagnetStrengthAtt = actionElement.Attribute("repelMagnetStrength");
                    if (repelMagnetStrengthAtt != null && repelMagnetStrengthAtt.Value != string.Empty)
                    {
                        action.RepelMagnetStrength = float.Parse(repelMagnetStrengthAtt.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        action.RepelMagnetStrength = 0f;
                    }

                    var zoomFactorAtt = actionElement.Attribute("zoomFactor");
                    if (zoomFactorAtt != null && zoomFactorAtt.Value != string.Empty)
                    {
                        action.ZoomFactor = float.Parse(zoomFactorAtt.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        action.ZoomFactor = 0f;
                    }

                    // Absolute X and Y replace any target computed from xDist/yDist above.
                    // serializeAction always writes X and Y, because it starts from
                    // serializeVector2 of TargetPosition, so reloaded saved data takes this path.
                    if (actionElement.Attribute("X") != null && actionElement.Attribute("Y") != null)
                    {
                        action.TargetPosition = createVector2(actionElement);
                    }

                    // The direction is read only for this action name; other actions keep the
                    // TriggerAction's own value. The fallback to the trigger element lets one
                    // direction placed on the trigger apply to every AcceleratePlayer action that
                    // has none of its own.
                    if (actionAtt != null && actionAtt.Value == "AcceleratePlayer")
                    {
                        // First check the action element, then check the main element.
                        var accelerationDirectionElement = actionElement.Element("accelerationDirection") ?? element.Element("accelerationDirection");
                        if (accelerationDirectionElement != null)
                        {
                            action.AccelerationDirection = createVector2(accelerationDirectionElement);
                        }
                    }

                    // Same lookup order as the acceleration direction: the action's own
                    // cameraOffset child first, then one on the trigger element. It is read only
                    // for SetCameraOffset actions.
                    if (actionAtt != null && actionAtt.Value == "SetCameraOffset")
                    {
                        // First check the action element, then check the main element.
                        var cameraOffsetElement = actionElement.Element("cameraOffset") ?? element.Element("cameraOffset");
                        if (cameraOffsetElement != null)
                        {
                            action.CameraOffset = createVector2(cameraOffsetElement);
                        }
                    }

                    var popUpTextAtt = actionElement.Attribute("popUpText");
                    if (popUpTextAtt != null && popUpTextAtt.Value != string.Empty)
                    {
                        action.PopUpText = popUpTextAtt.Value;
                    }
                    else
                    {
                        action.PopUpText = string.Empty;
                    }

                    var popUpGraphicAtt = actionElement.Attribute("popUpGraphic");
                    // Unlike the other string fields, an empty popUpGraphic is copied as it is.
                    // The outcome is the same empty string either way.
                    if (popUpGraphicAtt != null)
                    {
                        action.PopUpGraphic = popUpGraphicAtt.Value;
                    }
                    else
                    {
                        action.PopUpGraphic = string.Empty;
                    }

                    trigger.Actions.Add(action);
                }
            }
        }
        /// <summary>
        /// Shared setup for every trigger subtype. It loads the actions, the recurrence flag and
        /// the activation state, then attaches the component to the entity. It returns the same
        /// instance it was given, so callers can cast the result back to their concrete type. The
        /// caller reads its subtype-specific attributes afterwards, when the component is already
        /// on the entity.
        /// </summary>
        private static TriggerComponent createTriggerComponent(XElement element, Entity entity, TriggerComponent component)
        {
            if (component != null)
            {
                loadTriggerActions(element, entity, component);

                var isRecurring = element.Attribute("isRecurring");
                if (isRecurring != null)
                {
                    // bool.Parse accepts true/false in any letter case and throws on anything
                    // else, such as 1 or yes.
                    component.IsRecurring = bool.Parse(isRecurring.Value);
                }
                else
                {
                    component.IsRecurring = false;
                }

                var isDisabled = element.Attribute("beginDeactivated");
                // A value of true deactivates the trigger. A missing attribute or false calls
                // Activate explicitly, so the state after loading never depends on the
                // constructor.
                if (isDisabled != null && bool.Parse(isDisabled.Value))
                {
                    component.Deactivate();
                }
                else
                {
                    component.Activate();
                }

                if (entity != null)
                {
                    entity.AddComponent(component);
                }
            }
            else
            {
                throw new ArgumentException("Instance of TriggerComponent derived type cannot be null.", "component");
            }

            return component;
        }

        private static Artemis.Component createTriggerColliderComponent(XElement element, Entity entity)
        {
            TriggerColliderComponent trigger = new TriggerColliderComponent();

            trigger = (TriggerColliderComponent)createTriggerComponent(element, entity, trigger);

            // When collidableTag is absent, the tag keeps the value the constructor gave it.
            var type = element.Attribute("collidableTag");
            if (type != null)
            {
                trigger.CollidableTag = type.Value;
            }

            var activate = element.Attribute("activate");
            if (activate != null)
            {
                // onContact sets only the contact flag, onEnter and onExit set their own flag, and
                // onBoth sets enter and exit. Any other text, for example never, clears all three,
                // just as a missing attribute does.
                if (activate.Value == "onContact")
                {
                    trigger.ActivateOnContact = true;
                    trigger.ActivateOnEnter = false;
                    trigger.ActivateOnExit = false;
                }
                else
                {
                    trigger.ActivateOnContact = false;
                    if (activate.Value == "onEnter" || activate.Value == "onBoth")
                    {
                        trigger.ActivateOnEnter = true;
                    }
                    else
                    {
                        trigger.ActivateOnEnter = false;
                    }
                    if (activate.Value == "onExit" || activate.Value == "onBoth")
                    {
                        trigger.ActivateOnExit = true;
                    }
                    else
                    {
                        trigger.ActivateOnExit = false;
                    }
                }
            }
            else
            {
                trigger.ActivateOnContact = trigger.ActivateOnEnter = trigger.ActivateOnExit = false;
            }

            return trigger;
        }

        private static Artemis.Component createTriggerMagSensorComponent(XElement element, Entity entity)
        {
            TriggerMagSensorComponent trigger = new TriggerMagSensorComponent();

            trigger = (TriggerMagSensorComponent)createTriggerComponent(element, entity, trigger);

            var fullCharge = element.Attribute("fullCharge");
            if (fullCharge != null)
            {
                // fullCharge is parsed as a long. A missing attribute leaves the constructor's
                // value in place.
                trigger.FullCharge = long.Parse(fullCharge.Value, CultureInfo.InvariantCulture);
            }

            return trigger;
        }

        private static Artemis.Component createTriggerTimerComponent(XElement element, Entity entity)
        {
            var trigger = new TriggerTimerComponent();

            // The return value is the same instance as trigger, so it is not cast or reassigned
            // here.
            createTriggerComponent(element, entity, trigger);

            var time = element.Attribute("time");
            if (time != null)
            {
                // Both fields get the same value so the countdown starts full. Without a time
                // attribute the timer is set to 1 millisecond.
                trigger.InitialMilliseconds = trigger.MillisecondsLeft = long.Parse(time.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                trigger.InitialMilliseconds = trigger.MillisecondsLeft = 1;
            }

            return trigger;
        }

        private static Artemis.Component createParticleComponent(XElement element, Entity entity)
        {
            // effect is required: if the attribute is missing, effect.Value throws a
            // NullReferenceException before the component is built.
            var effect = element.Attribute("effect");
            var attach = element.Attribute("spriteattached");
            bool attaches = false;
            if (attach != null)
            {
                attaches = bool.Parse(attach.Value);
            }

            var component = new ParticleComponent(effect.Value, attaches);
            
            if (entity != null)
            {
                entity.AddComponent(component);
            }

            // The attach variable is reused for the later attributes. enabled defaults to true and
            // attached_to_body to false when absent.
            attach = element.Attribute("enabled");
            if (attach != null)
            {
                component.Enabled = bool.Parse(attach.Value);
            }
            else
            {
                component.Enabled = true;
            }

            attach = element.Attribute("attached_to_body");
            if (attach != null)
            {
                component.AttachToBody = bool.Parse(attach.Value);
            }
            else
            {
                component.AttachToBody = false;
            }

            return component;
        }

        private static Artemis.Component createModelComponent(XElement element, Entity entity)
        {
            var component = new ModelComponent();

            if (entity != null)
            {
                entity.AddComponent(component);
            }

            var modelName = element.Attribute("name");
            // The model is loaded through the content manager from the Models folder, so name
            // crate loads Models\crate. The name attribute is required, and the SpriteManager must
            // already be set.
            component.Model = _spriteManager.Content.Load<Model>("Models\\" + modelName.Value);
            var scale = element.Attribute("scale");
            if (scale != null)
            {
                component.Scale = float.Parse(scale.Value, CultureInfo.InvariantCulture);
            }

            // Rotation is a child element, not an attribute, and createVector3 requires all of its
            // X, Y and Z attributes.
            var rotation = element.Element("Rotation");
            if (rotation != null)
            {            
                component.Rotation = createVector3(rotation);
            }

            return component;
        }

        private static Artemis.Component createAnimationComponent(XElement element, Entity entity)
        {
            AnimationComponent animator = null;

            var player = element.Attribute("player_type");
            if (player != null)
            {
                // The value modelAnimation selects the skinned model animation player. With no
                // player_type attribute, the AnimationComponent constructor's default player is
                // used.
                switch (player.Value)
                {
                    case "modelAnimation":
                        animator = new AnimationComponent(entity, _spriteManager.Content, new AttractionLibrary.Animation.SkinnedModelAnimationPlayer());
                        break;
                }
            }
            else
            {
                animator = new AnimationComponent(entity, _spriteManager.Content);
            }

            if (entity != null)
                entity.AddComponent(animator);

            var animationToLoad = element.Attribute("startAnimation");
            if (animationToLoad != null)
            {
                // The animation is selected by name through the player's AnimationIndex.
                // serializeAnimationComponent writes this attribute from CurrentAnimation.Name.
                animator.AnimationPlayer.AnimationIndex = animationToLoad.Value;
            }

            return animator;
        }

        private static Artemis.Component createMovementComponent(XElement element, Entity entity)
        {
            MovementComponent component = null;

            if (entity != null)
            {
                component = entity.GetComponent<MovementComponent>();
                // Removing the old component first keeps a single MovementComponent on the entity.
                // The replacement starts from constructor defaults and does not inherit the old
                // velocity or nodes.
                if (component != null)
                {
                    // Overwrite existing component.
                    entity.RemoveComponent<MovementComponent>();
                }
                component = new MovementComponent();
                entity.AddComponent(component);
            }
            else // Else entity is null, and we're not adding it to an entity.
            {
                component = new MovementComponent();
            }

            XAttribute potential;

            // Retrieve velocity.
            potential = element.Attribute("velocity");
            if (potential != null)
            {
                component.Velocity = float.Parse(potential.Value, CultureInfo.InvariantCulture);
            }

            // Retrieve isLooping
            potential = element.Attribute("isLooping");
            if (potential != null)
            {
                component.IsLooping = bool.Parse(potential.Value);
            }

            potential = element.Attribute("isRelative");
            if (potential != null)
            {
                component.IsRelative = bool.Parse(potential.Value);
            }

            potential = element.Attribute("easing");
            if (potential != null)
            {
                // easing holds the enum value's name, as serializeMovementComponent writes it.
                component.Easing = EnumTools.Parse<MovementComponent.EasingMethod>(potential.Value);
            }

            potential = element.Attribute("rotationVelocity");
            if (potential != null)
            {
                component.RotationVelocity = float.Parse(potential.Value, CultureInfo.InvariantCulture);
            }
            

            // Retrieve Nodes.
            var nodes = element.Elements("node");
            // Nodes are appended in document order, so the path keeps the order of the file. Each
            // node needs both X and Y.
            foreach (var node in nodes)
            {
                component.Nodes.Add(createVector2(node));
            }

            return component;
        }

        private static Artemis.Component createSpriteComponent(XElement element, Entity entity)
        {
            // The entity is passed to the constructor even when it is null; only the AddComponent
            // call is skipped.
            SpriteComponent component = new SpriteComponent(entity);

            if (entity != null)
            {
                entity.AddComponent(component);
            }
            
            var potentialScale = element.Attribute("scale");
            if (potentialScale != null)
            {
                component.Scale = float.Parse(potentialScale.Value, CultureInfo.InvariantCulture);
            }

            var potentialTile = element.Attribute("tile");
            {
                // tile is written only when true, so a missing attribute leaves the constructor's
                // value.
                if (potentialTile != null)
                {
                    component.Tile = bool.Parse(potentialTile.Value);
                }
            }

            // Any failure during the lookup, such as an unknown name or an unset SpriteManager, is
            // caught and ignored. Sprite keeps whatever the constructor gave it, and loading
            // continues.
            try
            {
                var spriteName = element.Attribute("spriteName");
                if (spriteName != null)
                {
                    component.Sprite = _spriteManager[spriteName.Value];
                }
            }
            catch
            { }

            return component;
        }

        private static Artemis.Component createLineBatchComponent(XElement element, Entity entity)
        {
            LineBatchComponent component = new LineBatchComponent(entity);

            if (entity != null)
            {
                entity.AddComponent(component);
            }

            // Every vertex needs X and Y; a missing one throws a NullReferenceException. The
            // Vertices list is created with the final count as its capacity.
            var verticesXML = element.Elements("vertex").ToArray();
            Vertices vertices = new Vertices(verticesXML.Length);
            for (int i = 0; i < verticesXML.Count(); i++)
            {
                vertices.Add(new Vector2(
                    float.Parse(verticesXML[i].Attribute("X").Value, CultureInfo.InvariantCulture),
                    float.Parse(verticesXML[i].Attribute("Y").Value, CultureInfo.InvariantCulture)));
            }
            component.Vertices = vertices;

            var color = element.Attribute("color");
            // color is an eight-digit hex string in RRGGBBAA order, the format writeColor
            // produces.
            if (color != null)
            {
                component.Color = createColor(color);
            }

            return component;
        }

        private static Artemis.Component createMagnetComponent(XElement element, Entity entity)
        {
            MagnetComponent component = new MagnetComponent(entity);
            if (entity != null)
            {
                entity.AddComponent(component);
            }

            // Both strengths are optional, and a missing one keeps the MagnetComponent
            // constructor's value. The XML names end in Power while the properties end in
            // Strength; serializeMagnetComponent uses the same pairing.
            var attractMagnetPower = element.Attribute("attractMagnetPower");
            {
                if (attractMagnetPower != null)
                {
                    component.AttractMagnetStrength = float.Parse(attractMagnetPower.Value, CultureInfo.InvariantCulture);
                }
            }
            var repelMagnetPower = element.Attribute("repelMagnetPower");
            {
                if (repelMagnetPower != null)
                {
                    component.RepelMagnetStrength = float.Parse(repelMagnetPower.Value, CultureInfo.InvariantCulture);
                }
            }

            return component;
        }

        private static Artemis.Component createPhysicsComponent(XElement element, Entity entity)
        {
            PhysicsComponent component = null;

            // Replace any existing PhysicsComponent.
            if (entity != null)
            {
                component = entity.GetComponent<PhysicsComponent>();
            }

            // component can only be non-null here after a lookup on a non-null entity, so
            // RemoveComponent is never called on null. The new component below then becomes the
            // entity's only PhysicsComponent.
            if (component != null)
            {
                entity.RemoveComponent<PhysicsComponent>();
            }

            component = new PhysicsComponent(entity);
            if (entity != null)
            {
                entity.AddComponent(component);
            }

            // Position comes from a pos child element, while rotation, friction and the flags are
            // attributes.
            var position = element.Element("pos");
            if (position != null)
            {
                component.Position = createVector2(position);
            }

            var rotation = element.Attribute("rotation");
            if (rotation != null)
            {
                component.Rotation = float.Parse(rotation.Value, CultureInfo.InvariantCulture);
            }

            var isSensor = element.Attribute("isSensor");
            if (isSensor != null)
            {
                component.IsSensor = bool.Parse(isSensor.Value);
            }

            var friction = element.Attribute("friction");
            if (friction != null)
            {
                component.Friction = float.Parse(friction.Value, CultureInfo.InvariantCulture);
            }

            var ignorePlayerCollisions = element.Attribute("ignore_player_collisions");
            if (ignorePlayerCollisions != null)
            {
                component.IgnoreCollisionsWithPlayer = bool.Parse(ignorePlayerCollisions.Value);
            }

            var bodyType = element.Attribute("bodyType");
            if (bodyType != null)
            {
                // The case labels are BodyType's enum names, which serializePhysicsComponent
                // writes. An unrecognized value leaves the body type from the constructor.
                switch (bodyType.Value)
                {
                    case "Static":
                        component.BodyType = BodyType.Static;
                        break;
                    case "Dynamic":
                        component.BodyType = BodyType.Dynamic;
                        break;
                    case "Kinematic":
                        component.BodyType = BodyType.Kinematic;
                        break;
                    default:
                        break;
                }
            }

            var shape = element.Element("shape");
            // Without a shape child, PhysicsShape keeps its constructed value. An unknown shape
            // type makes createShape return null, and that null is assigned.
            if (shape != null)
            {
                component.PhysicsShape = createShape(shape);
            }

            return component;
        }

        private static Artemis.Component createPlayerInputComponent(XElement element, Entity entity)
        {
            // No attributes are read, which matches serializePlayerInputComponent writing an empty
            // element.
            PlayerInputComponent component = new PlayerInputComponent(entity);
            if (entity != null)
            {
                entity.AddComponent(component);
            }

            return component;
        }

        private static Artemis.Component createTileArrayComponent(XElement element, Entity entity)
        {
            TileArrayComponent component = new TileArrayComponent(entity);

            if (entity != null)
            {
                entity.AddComponent(component);
            }
            
            // Each tile needs X, Y and value, where value is the sprite name passed to the
            // SpriteManager indexer. Unlike createSpriteComponent, any failure in this lookup
            // propagates to the caller.
            var tilesXML = element.Elements("tile").ToArray();
            for (int i = 0; i < tilesXML.Count(); i++)
            {
                var start = new Vector2(
                    float.Parse(tilesXML[i].Attribute("X").Value, CultureInfo.InvariantCulture),
                    float.Parse(tilesXML[i].Attribute("Y").Value, CultureInfo.InvariantCulture));
                var spriteName = tilesXML[i].Attribute("value").Value;

                component.Add(new Tile { Position = start, Sprite = _spriteManager[spriteName] });
            }

            // Layer holds a DISPLAYLAYER name; without it the layer is Fill.
            if (element.Attribute("Layer") != null)
            {
                component.Layer = AttractionLibrary.EnumTools.Parse<DISPLAYLAYER>(element.Attribute("Layer").Value);
            }
            else
            {
                component.Layer = DISPLAYLAYER.Fill;
            }

            return component;
        }

        /// <summary>
        /// All three attributes are required, so a missing one throws a NullReferenceException.
        /// </summary>
        private static Vector3 createVector3(XElement element)
        {
            float x = float.Parse(element.Attribute("X").Value, CultureInfo.InvariantCulture);
            float y = float.Parse(element.Attribute("Y").Value, CultureInfo.InvariantCulture);
            float z = float.Parse(element.Attribute("Z").Value, CultureInfo.InvariantCulture);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Reads the vertex children of element through createVector2, keeping document order, with
        /// the list's capacity set to the count.
        /// </summary>
        private static Vertices createVertices(XElement element)
        {
            var xmlVertices = element.Elements("vertex").ToArray();
            Vertices vertices = new Vertices(xmlVertices.Length);

            for (int i = 0; i < xmlVertices.Count(); i++)
            {
                vertices.Add(createVector2(xmlVertices[i]));
            }

            return vertices;
        }

        /// <summary>
        /// A null element yields Vector2.Zero, so an optional child element can be passed straight
        /// in. A present element still needs both X and Y.
        /// </summary>
        private static Vector2 createVector2(XElement element)
        {
            Vector2 result = Vector2.Zero;
            if (element != null)
            {
                float x = float.Parse(element.Attribute("X").Value, CultureInfo.InvariantCulture);
                float y = float.Parse(element.Attribute("Y").Value, CultureInfo.InvariantCulture);
                result = new Vector2(x, y);
            }
            
            return result;
        }
        
        /// <summary>
        /// X and Y may be fractional and are rounded with Math.Round's default round-to-even rule,
        /// so 2.5 becomes 2 and 3.5 becomes 4. Width and Height must be whole numbers or int.Parse
        /// throws.
        /// </summary>
        public static Rectangle createRectangle(XElement element)
        {
            int x = (int)Math.Round(float.Parse(element.Attribute("X").Value, CultureInfo.InvariantCulture));
            int y = (int)Math.Round(float.Parse(element.Attribute("Y").Value, CultureInfo.InvariantCulture));
            int width = int.Parse(element.Attribute("Width").Value, CultureInfo.InvariantCulture);
            int height = int.Parse(element.Attribute("Height").Value, CultureInfo.InvariantCulture);
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Reads two hex digits per channel in R, G, B, A order; for example, FF800040 gives R=255,
        /// G=128, B=0, A=64. A six-digit string leaves alpha at the array default of 0, which gives
        /// a fully transparent color. More than eight digits overruns the four-slot array and
        /// throws, and an odd length makes Substring throw.
        /// </summary>
        public static Color createColor(XAttribute color)
        {
            int[] colorChannels = new int[4];
            var value = color.Value;
            for (int i = 0; i < value.Length; i += 2)
            {
                colorChannels[i / 2] = int.Parse(value.Substring(i, 2),
                    System.Globalization.NumberStyles.HexNumber);
            }
            return new Color(colorChannels[0], colorChannels[1], colorChannels[2], colorChannels[3]);
        }

        private static Shape createShape(XElement element)
        {
            // With no type attribute the shape is a polygon. A polygon reads its node children as
            // vertices, and a circle reads its radius attribute; both get a density of 1.0. Any
            // other type falls through the switch and returns null.
            string type = "poly";
            Shape shape = null;
            var isType = element.Attribute("type");
            if (isType != null)
            {
                type = isType.Value;
            }

            switch (type)
            {
                case "poly":
                    var vertsXML = element.Elements("node").ToArray();
                    Vertices vertices = new Vertices(vertsXML.Length);
                    for (int i = 0; i < vertsXML.Length; i++)
                    {
                        vertices.Add(createVector2(vertsXML[i]));
                    }
                    shape = new PolygonShape(vertices, 1.0f);
                    break;
                case "circle":
                    shape = new CircleShape(float.Parse(element.Attribute("radius").Value, CultureInfo.InvariantCulture), 1.0f);
                    break;
            }

            return shape;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Fills a new child, named after the component's runtime type, through the matching
        /// serialize method and appends it to element, which is returned. The is checks run from
        /// top to bottom and the first match wins. A component that matches none of them adds
        /// nothing, and element comes back unchanged.
        /// </summary>
        public static XElement Serialize(XElement element, Component component)
        {
            XElement result = new XElement(component.GetType().Name);

            if (component is MagnetComponent)
            {
                result = serializeMagnetComponent(result, component);
            }
            else if (component is PhysicsComponent || component is Templates.ComponentProxy<PhysicsComponent>)
            {
                result = serializePhysicsComponent(result, component);
            }
            else if (component is PlayerInputComponent)
            {
                result = serializePlayerInputComponent(result, component);
            }
            else if (component is LineBatchComponent)
            {
                result = serializeLineBatchComponent(result, component);
            }
            else if (component is SpriteComponent)
            {
                result = serializeSpriteComponent(result, component);
            }
            else if (component is ParticleComponent)
            {
                result = serializeParticleComponent(result, component);
            }
            else if (component is AnimationComponent)
            {
                result = serializeAnimationComponent(result, component);
            }
            else if (component is StateAnimationComponent)
            {
                result = serializeStateAnimationComponent(result, component);
            }
            else if (component is MovementComponent)
            {
                result = serializeMovementComponent(result, component);
            }
            else if (component is TileArrayComponent)
            {
                result = serializeTileArrayComponent(result, component);
            }
            else if (component is TriggerTimerComponent)
            {
                result = serializeTriggerTimerComponent(result, component);
            }
            else if (component is TriggerMagSensorComponent)
            {
                result = serializeTriggerMagSensorComponent(result, component);
            }
            else if (component is TriggerColliderComponent)
            {
                result = serializeTriggerColliderComponent(result, component);
            }
            else if (component is StickyComponent)
            {
                result = serializeStickyComponent(result, component);
            }
            else
            {
                return element;
            }

            element.Add(result);

            return element;
        }

        /// <summary>
        /// Adds nothing beyond the element name, which is all createStickyComponent needs.
        /// </summary>
        public static XElement serializeStickyComponent(XElement element, Component component)
        {

            return element;
        }

        /// <summary>
        /// Writes a sprite element with name and path attributes plus sourceRectangle and origin
        /// children. A null Path is written as an empty string because XAttribute does not accept a
        /// null value.
        /// </summary>
        public static XElement Serialize(Sprite sprite)
        {
            string path = "";
            if (sprite.Path != null)
            {
                path = sprite.Path;
            }

            XElement element = new XElement("sprite",
                new XAttribute("name", sprite.Name),
                new XAttribute("path", path));
            // serializeRectangle and serializeVector2 return generically named elements that are
            // renamed here. Their X, Y, Width and Height attributes have the same form that
            // createRectangle and createVector2 read.
            var node = serializeRectangle(sprite.SourceRectangle);
            node.Name = "sourceRectangle";
            element.Add(node);
            node = serializeVector2(sprite.Origin);
            node.Name = "origin";
            element.Add(node);

            return element;
        }

        /// <summary>
        /// XAttribute formats floats through XmlConvert, so the text does not depend on the current
        /// culture and parses back with the invariant culture.
        /// </summary>
        private static XElement serializeVector2(Vector2 point)
        {
            XElement element = new XElement("point",
                new XAttribute("X", point.X),
                new XAttribute("Y", point.Y));
            return element;
        }

        private static XElement serializeRectangle(Rectangle rect)
        {
            XElement element = new XElement("rect",
                new XAttribute("X", rect.X),
                new XAttribute("Y", rect.Y),
                new XAttribute("Width", rect.Width),
                new XAttribute("Height", rect.Height));
            return element;
        }

        private static XElement serializeTileArrayComponent(XElement element, Component component)
        {
            TileArrayComponent actual = (TileArrayComponent)component;

            // Save tiles.
            foreach (var tile in actual.GetTiles())
            {
                // Positions are written with one decimal place, so 12.37 is saved as 12.4 and
                // reloads as 12.4. value holds the sprite's name for the SpriteManager lookup in
                // createTileArrayComponent.
                element.Add(new XElement("tile",
                    new XAttribute("X", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", tile.Position.X)),
                    new XAttribute("Y", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", tile.Position.Y)),
                    new XAttribute("value", tile.Sprite.Name)));
            }

            // The layer is written as its enum name, which EnumTools.Parse reads back on load.
            element.Add(new XAttribute("Layer", EnumTools.GetName<DISPLAYLAYER>(actual.Layer)));

            return element;
        }

        private static XElement serializeMagnetComponent(XElement element, Component component)
        {
            MagnetComponent actual = (MagnetComponent)component;

            // Save repel power.
            element.Add(new XAttribute("repelMagnetPower", actual.RepelMagnetStrength));

            // Save attract power.
            element.Add(new XAttribute("attractMagnetPower", actual.AttractMagnetStrength));

            return element;
        }

        private static XElement serializeMovementComponent(XElement element, Component component)
        {
            MovementComponent actual = (MovementComponent)component;

            // Save velocity, looping, etc.
            element.Add(new XAttribute("velocity", actual.Velocity));
            element.Add(new XAttribute("isLooping", actual.IsLooping));
            element.Add(new XAttribute("rotationVelocity", actual.RotationVelocity));
            // The easing value is written through the enum's ToString, which gives the name
            // createMovementComponent parses.
            element.Add(new XAttribute("easing", actual.Easing));
            // isRelative is written only when true; on load, a missing attribute leaves the
            // constructor's value.
            if (actual.IsRelative)
            {
                element.Add(new XAttribute("isRelative", true));
            }

            foreach (var point in actual.Nodes)
            {
                var node = serializeVector2(point);
                node.Name = "node";
                element.Add(node);
            }

            return element;
        }

        /// <summary>
        /// Writes the layout that createPhysicsComponent reads: a pos child, then rotation,
        /// isSensor, friction, bodyType and ignore_player_collisions attributes, then a shape
        /// child.
        /// </summary>
        private static XElement serializePhysicsComponent(XElement element, Component component)
        {
            PhysicsComponent actual = (PhysicsComponent)component;

            // Save position.
            var node = new XElement("pos");
            node.Add(new XAttribute("X", actual.Position.X));
            node.Add(new XAttribute("Y", actual.Position.Y));
            element.Add(node);

            // Save rotation, sensor, bodytype.
            element.Add(new XAttribute("rotation", actual.Rotation));
            element.Add(new XAttribute("isSensor", actual.IsSensor));
            element.Add(new XAttribute("friction", actual.Friction));
            element.Add(new XAttribute("bodyType", actual.BodyType));
            element.Add(new XAttribute("density", 0.0f));
            element.Add(new XAttribute("ignore_player_collisions", actual.IgnoreCollisionsWithPlayer));

            // serializeShape appends the shape child to element itself, so no return value is
            // needed.
            serializeShape(element, actual.PhysicsShape);

            return element;
        }

        /// <summary>
        /// Adds nothing beyond the element name, matching createPlayerInputComponent reading no
        /// attributes.
        /// </summary>
        private static XElement serializePlayerInputComponent(XElement element, Component component)
        {
            return element;
        }

        private static XElement serializeLineBatchComponent(XElement element, Component component)
        {
            LineBatchComponent actual = (LineBatchComponent)component;

            foreach (var point in actual.Vertices)
            {
                // Vertices are written with one decimal place, as tile positions are, so
                // fractional coordinates reload rounded to tenths.
                element.Add(new XElement("vertex",
                    new XAttribute("X", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", point.X)),
                    new XAttribute("Y", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", point.Y))));
            }

            // The color is written as RRGGBBAA hex through writeColor, the format createColor
            // parses.
            element.Add(new XAttribute("color", writeColor(actual.Color)));

            return element;
        }

        private static XElement serializeSpriteComponent(XElement element, Component component)
        {
            SpriteComponent actual = (SpriteComponent)component;

            element.Add(new XAttribute("scale", actual.Scale));
            element.Add(new XAttribute("spriteName", actual.Sprite.Name));
            // tile is written only when true, and createSpriteComponent treats a missing attribute
            // as the constructor's value.
            if (actual.Tile)
            {
                element.Add(new XAttribute("tile", true));
            }

            return element;
        }

        private static XElement serializeParticleComponent(XElement element, Component component)
        {
            ParticleComponent actual = (ParticleComponent)component;

            // effect stores the component's Name, which createParticleComponent passes back to the
            // ParticleComponent constructor.
            element.Add(new XAttribute("effect", actual.Name));
            element.Add(new XAttribute("spriteattached", actual.SpriteAttached));
            element.Add(new XAttribute("enabled", actual.Enabled));
            element.Add(new XAttribute("attached_to_body", actual.AttachToBody));

            return element;
        }

        private static XElement serializeAnimationComponent(XElement element, Component component)
        {
            AnimationComponent actual = (AnimationComponent)component;

            // startAnimation is written only when an animation is current. player_type is written
            // only for the skinned model player, so any other player reloads with the default one.
            if (actual.CurrentAnimation != null)
            {
                element.Add(new XAttribute("startAnimation", actual.CurrentAnimation.Name));
            }
            if (actual.AnimationPlayer is AttractionLibrary.Animation.SkinnedModelAnimationPlayer)
            {
                element.Add(new XAttribute("player_type", "modelAnimation"));
            }

            return element;
        }

        private static XElement serializeStateAnimationComponent(XElement element, Component component)
        { 
            // Adds nothing beyond the element name.
            return element;
        }

        /// <summary>
        /// Starts from serializeVector2 of TargetPosition renamed to action, so X and Y are always
        /// present and the loader treats them as the absolute target. Action is always written.
        /// Every other field is written only when it differs from the default loadTriggerActions
        /// uses, so omitted values reload unchanged.
        /// </summary>
        private static XElement serializeAction(TriggerAction action)
        {
            var result = serializeVector2(action.TargetPosition);
            result.Name = "action";

            result.Add(new XAttribute("action", action.Action));
            if (!string.IsNullOrEmpty(action.TargetGraphic))
            {
                result.Add(new XAttribute("targetGraphic", action.TargetGraphic));
            }
            if (!string.IsNullOrEmpty(action.TargetTag))
            {
                result.Add(new XAttribute("targetTag", action.TargetTag));
            }
            if (action.TargetVelocityX != 0)
            {
                result.Add(new XAttribute("xVelocity", action.TargetVelocityX));
            }
            if (action.TargetVelocityY != 0)
            {
                result.Add(new XAttribute("yVelocity", action.TargetVelocityY));
            }
            // float.Epsilon is the smallest positive float, so this writes every value except zero
            // and exactly plus or minus float.Epsilon.
            if (action.AttractMagnetStrength > float.Epsilon || action.AttractMagnetStrength < -float.Epsilon)
            {
                result.Add(new XAttribute("attractMagnetStrength", action.AttractMagnetStrength));
            }
            if (action.RepelMagnetStrength > float.Epsilon || action.RepelMagnetStrength < -float.Epsilon)
            {
                result.Add(new XAttribute("repelMagnetStrength", action.RepelMagnetStrength));
            }
            if (action.ZoomFactor > float.Epsilon || action.ZoomFactor < -float.Epsilon)
            {
                result.Add(new XAttribute("zoomFactor", action.ZoomFactor));
            }
            if (!string.IsNullOrEmpty(action.PopUpText))
            {
                result.Add(new XAttribute("popUpText", action.PopUpText));
            }
            if (!string.IsNullOrEmpty(action.PopUpGraphic))
            {
                result.Add(new XAttribute("popUpGraphic", action.PopUpGraphic));
            }
            // Written as child elements. loadTriggerActions reads them only for AcceleratePlayer
            // and SetCameraOffset actions.
            if (action.AccelerationDirection != Vector2.Zero)
            {
                var node = serializeVector2(action.AccelerationDirection);
                node.Name = "accelerationDirection";
                result.Add(node);
            }
            if (action.CameraOffset != Vector2.Zero)
            {
                var node = serializeVector2(action.CameraOffset);
                node.Name = "cameraOffset";
                result.Add(node);
            }

            return result;
        }

        private static XElement serializeTriggerTimerComponent(XElement element, Component component)
        {
            TriggerTimerComponent actual = (TriggerTimerComponent)component;

            // time is taken from InitialMilliseconds, not MillisecondsLeft, so a timer that has
            // partly run reloads with its full duration.
            element.Add(new XAttribute("time", actual.InitialMilliseconds));
            foreach (var action in actual.Actions)
            {
                element.Add(serializeAction(action));
            }
            element.Add(new XAttribute("isRecurring", actual.IsRecurring));
            // beginDeactivated is the negation of IsActive, which createTriggerComponent turns
            // back into a Deactivate or Activate call.
            element.Add(new XAttribute("beginDeactivated", !actual.IsActive()));

            return element;
        }

        private static XElement serializeTriggerMagSensorComponent(XElement element, Component component)
        {
            TriggerMagSensorComponent actual = (TriggerMagSensorComponent)component;

            // FullCharge is written as a long, which createTriggerMagSensorComponent parses back
            // with long.Parse.
            element.Add(new XAttribute("fullCharge", actual.FullCharge));
            foreach (var action in actual.Actions)
            {
                element.Add(serializeAction(action));
            }
            element.Add(new XAttribute("isRecurring", actual.IsRecurring));
            element.Add(new XAttribute("beginDeactivated", !actual.IsActive()));

            return element;
        }

        private static XElement serializeTriggerColliderComponent(XElement element, Component component)
        {
            TriggerColliderComponent actual = (TriggerColliderComponent)component;

            // Contact takes priority over enter and exit, as it does when loading. The final
            // branch writes onEnter both when only ActivateOnEnter is set and when no flag is set.
            if (actual.ActivateOnContact)
            {
                element.Add(new XAttribute("activate", "onContact")); // overrides enter and exit
            }
            else if (actual.ActivateOnEnter && actual.ActivateOnExit)
            {
                element.Add(new XAttribute("activate", "onBoth"));
            }
            else if (actual.ActivateOnExit)
            {
                element.Add(new XAttribute("activate", "onExit"));
            }
            else
            {
                element.Add(new XAttribute("activate", "onEnter"));
            }
            // A null tag is written as an empty string because XAttribute does not accept null
            // values.
            element.Add(new XAttribute("collidableTag", actual.CollidableTag ?? string.Empty));

            // Add actions.
            foreach (var action in actual.Actions)
            {
                element.Add(serializeAction(action));
            }

            element.Add(new XAttribute("isRecurring", actual.IsRecurring));
            element.Add(new XAttribute("beginDeactivated", !actual.IsActive()));

            return element;
        }

        /// <summary>
        /// Polygons are written without a type attribute because createShape treats a missing type
        /// as a polygon; circles write type and radius. A null shape or any other shape type adds
        /// nothing, so the component reloads without a shape child.
        /// </summary>
        private static void serializeShape(XElement parent, Shape shape)
        { 
            PolygonShape poly = shape as PolygonShape;
            if (poly != null)
            {
                XElement shp = new XElement("shape");
                foreach (var node in poly.Vertices)
                {
                    shp.Add(new XElement("node",
                        new XAttribute("X", node.X),
                        new XAttribute("Y", node.Y)));
                }
                parent.Add(shp);
                return;
            }
            CircleShape circle = shape as CircleShape;
            if (circle != null)
            {
                parent.Add(new XElement("shape",
                    new XAttribute("type", "circle"),
                    new XAttribute("radius", circle.Radius)));
            }
        }

        /// <summary>
        /// Two uppercase hex digits per channel in R, G, B, A order; for example, R=255, G=128,
        /// B=0, A=64 gives FF800040, which createColor reads back.
        /// </summary>
        public static string writeColor(Color color)
        {
            string result;
            result = color.R.ToString("X2") + color.G.ToString("X2") +
                color.B.ToString("X2") + color.A.ToString("X2");

            return result;
        }
        #endregion

    }
}
