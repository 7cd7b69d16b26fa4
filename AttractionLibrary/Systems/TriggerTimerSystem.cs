/*
 * Runs the actions attached to trigger components and decides when those triggers fire.
 * TriggerTimerSystem counts each active timer down by the world's frame delta, and
 * TriggerColliderSystem marks colliders as triggered from inside the physics collision callback;
 * on a later Process pass, both hand the component to TriggerSystem.ExecuteTriggerActions and then
 * re-arm or deactivate it. TriggerSystem holds one static camera, which SetCamera must set before
 * any player teleport or camera action runs. Some actions rewrite their own Action value, so the
 * same trigger can behave differently the next time it fires.
 */
using Artemis;
using AttractionLibrary.Components;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics;
using System.Diagnostics;

namespace AttractionLibrary.Systems
{
    /// <summary>
    /// Stateless apart from the camera, so every system that fires triggers shares the same action
    /// logic and the same camera.
    /// </summary>
    public static class TriggerSystem
    {
        /// <summary>
        /// Read by TeleportEntity (when the player is the target), SetCameraZoom and
        /// SetCameraOffset. It is never assigned anywhere except SetCamera.
        /// </summary>
        private static Camera2D _globalCam;

        public static void SetCamera(Camera2D cam)
        {
            // Null is rejected, so once a camera is set it stays non-null; a later call replaces
            // it.
            if (cam != null) _globalCam = cam;
            else throw new ArgumentException("Null Camera2D passed to trigger system.");
        }

        /// <summary>
        /// Runs every action in c.Actions in list order. e is the entity that owns the trigger, and
        /// each action gets its own target. Several cases throw when the target lacks a needed
        /// component, which stops the remaining actions in the list.
        /// </summary>
        public static void ExecuteTriggerActions(TriggerComponent c, Entity e, EntityWorld world)
        {
            Entity action_target = null;
            // Looked up once before the loop and used only by KillPlayer and AcceleratePlayer.
            Entity player = Globals.Entities.PLAYER;

            // Logic to trigger an event upon entering a trigger region.
            foreach (TriggerAction action in c.Actions)
            {
                // Determine the default target entity for the next action.
                if (!String.IsNullOrEmpty(action.TargetTag))
                {
                    // If no entity carries the tag, the action falls back to the trigger's own
                    // entity instead of being skipped.
                    action_target = world.TagManager.GetEntity(action.TargetTag) ?? e;
                }
                else
                {
                    action_target = e;
                }

                // Decide what to do based on the next action of the Trigger.
                switch (action.Action)
                {
                    case TRIGGERACTION.DoNothing:
                        break;
                    case TRIGGERACTION.KillPlayer:
                        // Skipped while the player is immortal or already dead, so overlapping
                        // kill triggers during one death don't raise the death counts twice.
                        if (!Globals.Player.IS_IMMORTAL && !Globals.Player.KILLED)
                        {
                            Globals.Player.KILLED.Value = true;

                            // Increase death count.
                            Globals.Levels.SAVE_GAME_DATA.Value.DeathCount++;
                            // Two counters are kept: the running total in the save data and the
                            // count for the current level.
                            Globals.Levels.CURRENT_LEVEL_DEATH_COUNT.Value++;

                            // Determine explosion effect.
                            Globals.Player.DEAD_TIME.Value = 0;

                            PhysicsComponent playerPhysics = player.GetComponent<PhysicsComponent>();
                            // The prefab of the trigger's own entity decides the death effect by
                            // its Base name, not by anything on the player.
                            PrefabComponent trigger_object = e.GetComponent<PrefabComponent>();
                            ModelComponent model = player.GetComponent<ModelComponent>();

                            AnimationComponent anim = player.GetComponent<AnimationComponent>();

                            // The player body and the tire body are both stopped so neither keeps
                            // drifting during the death effect.
                            playerPhysics.PhysicsBody.LinearVelocity = Vector2.Zero;
                            playerPhysics.PhysicsBody.AngularVelocity = 0.0f;

                            Globals.Player.TIRE_PHYSICS_BODY.Value.LinearVelocity = Vector2.Zero;
                            Globals.Player.TIRE_PHYSICS_BODY.Value.AngularVelocity = 0.0f;

                            // Reset to the default on every death; only the water branch below
                            // overrides it, with 2100.
                            Globals.Player.DEATH_DURATION.Value = Globals.Player.DEATH_DURATION.Default;

                            // A Base such as "laser_beam" dissolves, and any Base containing
                            // "water" anywhere drowns. Everything else, including a trigger
                            // without a prefab, explodes.
                            if (trigger_object != null && trigger_object.Base.StartsWith("laser"))
                            {
                                Globals.Misc.AUDIO_MANAGER.Value.PlaySound("death_laser");
                                Globals.Player.DEATH_EFFECT.Value = DEATH_EFFECT.Dissolve;
                            }
                            else if (trigger_object != null && trigger_object.Base.Contains("water"))
                            {
                                Globals.Misc.AUDIO_MANAGER.Value.PlaySound("death_water");
                                Globals.Player.DEATH_EFFECT.Value = DEATH_EFFECT.Drown;
                                anim.AnimationPlayer.AnimationIndex = "player_waterdeath";
                                anim.AnimationPlayer.Start();
                                Globals.Player.DEATH_DURATION.Value = 2100;
                            }
                            else
                            {
                                Globals.Player.DEATH_EFFECT.Value = DEATH_EFFECT.Explode;
                                // The "splosion" tag allows one explosion entity at a time. If one
                                // still exists, the effect is still set to Explode, but no sound,
                                // hiding or new particles follow.
                                if (world.TagManager.GetEntity("splosion") == null)
                                {
                                    Globals.Misc.AUDIO_MANAGER.Value.PlaySound("explosion");

                                    model.Visible = false;
                                    // A short-lived entity at the player's position carries the
                                    // particles. Its non-recurring 990 ms timer holds an
                                    // EraseEntity action with no TargetTag, so the timer deletes
                                    // its own entity when it fires.
                                    Entity splosion = world.CreateEntity();
                                    splosion.Tag = "splosion";
                                    splosion.AddComponent<PhysicsComponent>(new PhysicsComponent() { Position = playerPhysics.Position });
                                    TriggerTimerComponent timer = new TriggerTimerComponent()
                                    {
                                        InitialMilliseconds = 990,
                                        MillisecondsLeft = 990,
                                        IsRecurring = false
                                    };
                                    timer.Actions.Add(new TriggerAction() { Action = TRIGGERACTION.EraseEntity });
                                    timer.Activate();

                                    splosion.AddComponent<TriggerTimerComponent>(timer);
                                    splosion.AddComponent<ParticleComponent>(world.SystemManager.GetSystem<ParticleUpdateSystem>().GetParticleComponent(PARTICLETYPE.player_splode));

                                    // Refresh is needed so the systems pick up the components just
                                    // added.
                                    splosion.Refresh();
                                }
                            }
                        }
                        break;
                    case TRIGGERACTION.TeleportEntity:
                        // Teleport needs a PhysicsComponent on the target; without one, the
                        // exception aborts the remaining actions.
                        if (action_target.HasComponent<PhysicsComponent>())
                        {
                            // Move to the target position.
                            var physical = action_target.GetComponent<PhysicsComponent>();
                            physical.Position = action.TargetPosition;

                            // Rebind camera if need be.
                            if (action_target.Tag == "player")
                            {
                                _globalCam.SetNeutralShot();
                                _globalCam.TrackingBody = physical.PhysicsBody;
                                _globalCam.MoveToTarget();
                            }
                            physical.PhysicsBody.LinearVelocity = Vector2.Zero;

                            // A teleported entity forgets its movement.
                            var movement = action_target.GetComponent<MovementComponent>();
                            // Removing the movement keeps path-following from pulling the entity
                            // back toward its old route. The Refresh afterward makes the systems
                            // see that the component is gone.
                            if (movement != null) action_target.RemoveComponent<MovementComponent>();
                            action_target.Refresh();
                        }
                        else
                        {
                            throw new Exception("Target of Trigger action TeleportEntity has no physical position.");
                        }
                        break;
                    case TRIGGERACTION.MoveEntity:
                        if (action_target.HasComponent<PhysicsComponent>())
                        {
                            // Move the target entity to the target position if possible.
                            var physics = action_target.GetComponent<PhysicsComponent>();
                            var mc = action_target.GetComponent<MovementComponent>();
                            // An existing MovementComponent is reused. It becomes an absolute
                            // two-node path from the current position to TargetPosition, and its
                            // offset and old nodes are dropped. Advance and RecalcVelocity then
                            // make the velocity match the new path at once.
                            if (mc != null)
                            {
                                mc.Offset = null;
                                mc.IsRelative = false;
                                mc.Clear();
                                mc.Nodes.Add(physics.Position);
                                mc.Nodes.Add(action.TargetPosition);

                                mc.Advance();
                                MoveLoopSystem.RecalcVelocity(mc, physics);
                            }
                            else
                            {
                                // Without a MovementComponent, a new one is built from the same
                                // two points and the action's X and Y velocities, then registered
                                // through Refresh.
                                mc = new MovementComponent(
                                    action_target,
                                    physics.Position,
                                    action.TargetPosition,
                                    action.TargetVelocityX,
                                    action.TargetVelocityY,
                                    false);
                                action_target.AddComponent(mc);
                                action_target.Refresh();
                            }
                        }
                        else
                        {
                            throw new Exception("Target of Trigger action MoveEntity has no physical position.");
                        }
                        break;
                    case TRIGGERACTION.UpdateSpawnPoint:
                        // Uses the trigger's own entity e, not action_target, so the checkpoint's
                        // position becomes the respawn point. Its animation, if any, is restarted.
                        if (e.HasComponent<PhysicsComponent>())
                        {
                            PlayerInputSystem.SpawnPosition = e.GetComponent<PhysicsComponent>().Position;
                            var anim = e.GetComponent<AnimationComponent>();
                            if (anim != null && anim.AnimationPlayer != null) anim.AnimationPlayer.Start();
                        }
                        else
                        {
                            throw new Exception("SpawnPoint entity has no physical position.");
                        }
                        break;
                    case TRIGGERACTION.ClearEntityGraphic:
                        if (action_target.HasComponent<SpriteComponent>())
                        {
                            action_target.GetComponent<SpriteComponent>().Sprite = null;
                        }
                        else
                        {
                            throw new Exception("Target of Trigger action ClearGraphic has no graphical component.");
                        }
                        break;
                    case TRIGGERACTION.SwapEntityGraphic:
                        if (action_target.HasComponent<SpriteComponent>())
                        {
                            // TargetGraphic is a key into the sprite manager owned by
                            // TileRenderSystem.
                            action_target.GetComponent<SpriteComponent>().Sprite = world.SystemManager.GetSystem<TileRenderSystem>()
                                .SpriteManager[action.TargetGraphic];
                        }
                        else
                        {
                            throw new Exception("Target of Trigger action SwapGraphic has no graphical component.");
                        }
                        break;
                    case TRIGGERACTION.ActivateTrigger:
                        // Takes the first trigger type found in this order: TriggerComponent,
                        // TriggerColliderComponent, TriggerTimerComponent, then
                        // TriggerMagSensorComponent. If none is found, the action does nothing.
                        TriggerComponent t = action_target.GetComponent<TriggerComponent>() ??
                            (TriggerComponent)action_target.GetComponent<TriggerColliderComponent>() ??
                            (TriggerComponent)action_target.GetComponent<TriggerTimerComponent>() ??
                            action_target.GetComponent<TriggerMagSensorComponent>();
                        if (t != null)
                        {
                            t.Activate();
                        }
                        break;
                    case TRIGGERACTION.ActivateTimer:
                        TriggerTimerComponent t2 = action_target.GetComponent<TriggerTimerComponent>();
                        if (t2 != null)
                        {
                            t2.Activate();
                        }
                        break;
                    case TRIGGERACTION.RestartTimer:
                        TriggerTimerComponent t3 = action_target.GetComponent<TriggerTimerComponent>();
                        if (t3 != null)
                        {
                            // Reloads the countdown but leaves the timer's active state unchanged.
                            t3.MillisecondsLeft = t3.InitialMilliseconds;
                        }
                        break;
                    case TRIGGERACTION.PlaySoundEffect:
                        break;
                    case TRIGGERACTION.AwardCollectable:
                        // After its first run, the action turns into DoNothing, so later firings
                        // of the same trigger skip it.
                        action.Action = TRIGGERACTION.DoNothing;
                        break;
                    // Charging and discharging alternate on one TriggerAction object. This case
                    // flips it to DischargeMagnet, and the discharge case flips it back, so
                    // whichever component holds it does the opposite the next time.
                    case TRIGGERACTION.ChargeMagnet:
                        // Add a magnet component to the action target.
                        MagnetComponent m;
                        if (action_target.HasComponent<MagnetComponent>())
                        {
                            m = action_target.GetComponent<MagnetComponent>();
                        }
                        else
                        {
                            m = new MagnetComponent(action_target);
                            action_target.AddComponent(m);
                        }
                        // The strengths are copied every time, so a recharge also updates a magnet
                        // that already exists.
                        m.AttractMagnetStrength = action.AttractMagnetStrength;
                        m.RepelMagnetStrength = action.RepelMagnetStrength;

                        // Add or reactivate a timer on in the action target.
                        TriggerTimerComponent t4;
                        if (action_target.HasComponent<TriggerTimerComponent>())
                        {
                            t4 = action_target.GetComponent<TriggerTimerComponent>();
                        }
                        else
                        {
                            t4 = new TriggerTimerComponent();
                            action_target.AddComponent<TriggerTimerComponent>(t4);
                            // A new timer takes its length from c's FullCharge, so this branch
                            // needs c to be a TriggerMagSensorComponent. For example, FullCharge
                            // 3000 gives a 3000 ms charge.
                            t4.InitialMilliseconds = ((TriggerMagSensorComponent)c).FullCharge;
                            // The timer gets this same action object, and the flip below makes it
                            // discharge when the timer fires.
                            t4.Actions.Add(action);
                            t4.IsRecurring = false;
                        }
                        // The countdown is reloaded even for an existing timer, so recharging
                        // early restarts the full duration.
                        t4.MillisecondsLeft = t4.InitialMilliseconds;
                        t4.Activate();

                        action.Action = TRIGGERACTION.DischargeMagnet;
                        action_target.Refresh();
                        break;
                    case TRIGGERACTION.DischargeMagnet:
                        // Remove a magnet from the action target.
                        if (action_target.HasComponent<MagnetComponent>())
                        {
                            action_target.RemoveComponent<MagnetComponent>();
                        }
                        else
                        {
                            // A discharge with no magnet present throws and stops the remaining
                            // actions.
                            throw new Exception("Target of Electromagnet action Discharge has no magnet component.");
                        }

                        // Add or reactivate a trigger on the action target.
                        TriggerMagSensorComponent m2;
                        if (action_target.HasComponent<TriggerMagSensorComponent>())
                        {
                            m2 = action_target.GetComponent<TriggerMagSensorComponent>();
                        }
                        else
                        {
                            m2 = new TriggerMagSensorComponent();
                            action_target.AddComponent<TriggerMagSensorComponent>(m2);
                            m2.Actions.Add(action);
                            m2.IsRecurring = false;
                            // A new sensor copies its FullCharge from the firing timer's
                            // InitialMilliseconds, so this branch needs c to be a
                            // TriggerTimerComponent. The charge length then carries over between
                            // cycles.
                            m2.FullCharge = ((TriggerTimerComponent)c).InitialMilliseconds;
                        }
                        m2.Activate();

                        action.Action = TRIGGERACTION.ChargeMagnet;
                        action_target.Refresh();
                        break;
                    case TRIGGERACTION.PopUpBox:
                        Globals.Menu.MENU_SYSTEM.Value.ShowPopup(action.PopUpText, action.PopUpGraphic);
                        break;
                    case TRIGGERACTION.PopUpCredits:
                        Globals.Menu.MENU_SYSTEM.Value.ShowCredits();
                        // The current state is saved before switching to InMenu, so the menu can
                        // return to it.
                        Globals.Menu.PREV_GAMESTATE.Value = Globals.Menu.GAMESTATE_HANDLE.Value;
                        Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.InMenu;
                        break;
                    case TRIGGERACTION.LoadNextLevel:
                        // Disable gravity on tire to keep it suspended while loading new level in the background.
                        Globals.Player.TIRE_PHYSICS_BODY.Value.IgnoreGravity = true;

                        // Pausing and resetting the recap menu hands control to the menu system;
                        // the level load itself is not started here.
                        Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.Paused;
                        Globals.Menu.MENU_SYSTEM.Value.ResetRecapMenu();
                        break;
                    case TRIGGERACTION.SetCameraZoom:
                        // Requires SetCamera to have been called first; the same holds for the
                        // offset below.
                        _globalCam.Zoom = action.ZoomFactor;
                        break;
                    case TRIGGERACTION.SetCameraOffset:
                        _globalCam.Offset = action.CameraOffset;
                        break;

                    case TRIGGERACTION.AcceleratePlayer:
                        {
                            var p_physics = player.GetComponent<PhysicsComponent>();
                            Vector2 dir = action.AccelerationDirection;
                            // Normalizing gives the impulse a magnitude of 1 whatever the length
                            // of AccelerationDirection. For example, (3,4) becomes (0.6,0.8).
                            dir.Normalize();
                            p_physics.PhysicsBody.ApplyLinearImpulse(dir);
                        }
                        break;
                    case TRIGGERACTION.EraseEntity:
                        // With no TargetTag, or a tag that matches no entity, this deletes the
                        // trigger's own entity.
                        action_target.Delete();
                        break;
                    case TRIGGERACTION.ToggleParticleSystem:
                        ParticleComponent particle = action_target.GetComponent<ParticleComponent>();
                        if (particle != null)
                        {
                            if (particle.Enabled) particle.Enabled = false;
                            else particle.Enabled = true;
                            // It toggles only once. If the target has no ParticleComponent, the
                            // action is left unchanged and is tried again the next time the
                            // trigger fires.
                            action.Action = TRIGGERACTION.DoNothing;
                        }
                        break;

                    case TRIGGERACTION.MakeDynamic:
                        if (action_target.HasComponent<PhysicsComponent>())
                        {
                            var physics_body = action_target.GetComponent<PhysicsComponent>();
                            physics_body.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
                        }
                        else
                        {
                            throw new Exception("Target of Trigger action MakeDynamic has no physics component.");
                        }
                        break;

                    case TRIGGERACTION.SpawnPrefab:
                        if (!String.IsNullOrEmpty(action.TargetTag))
                        {
                            // Here TargetTag names the prefab to create at TargetPosition; it is
                            // not used to find a target.
                            var new_ent = world.CreateEntity(action.TargetTag, action.TargetPosition);
                            var new_physics = new_ent.GetComponent<PhysicsComponent>();

                            if (new_physics.PhysicsBody != null)
                            {
                                // The action's X and Y velocities are cast to float and set as the
                                // new body's starting velocity.
                                new_physics.PhysicsBody.LinearVelocity = new Vector2((float)action.TargetVelocityX, (float)action.TargetVelocityY);
                            }
                        }
                        break;
                    default:
                        // Any action value without a case throws, naming the action.
                        throw new NotImplementedException("Unimplemented trigger action: " + action);
                }
            }
        }
    }

    /// <summary>
    /// Acts on every entity that has a TriggerTimerComponent.
    /// </summary>
    public class TriggerTimerSystem : EntityProcessingSystem
    {
        public TriggerTimerSystem()
            : base(typeof(TriggerTimerComponent))
        {

        }

        /// <summary>
        /// Firing takes two passes. While active, the timer loses world.Delta each pass; once the
        /// time left is below 1, Trigger is called, and the actions run on the next pass. For
        /// example, 990 ms at a delta of 16 is below 1 after 62 passes, at -2; pass 63 triggers and
        /// pass 64 runs the actions.
        /// </summary>
        public override void Process(Entity entity)
        {
            TriggerTimerComponent c = entity.GetComponent<TriggerTimerComponent>();
            if (c.WasTriggered())
            {
                TriggerSystem.ExecuteTriggerActions(c, entity, world);

                // If this is a recurring timer, reset it. Else, deactivate it.
                c.MillisecondsLeft = c.InitialMilliseconds;
                // The countdown is reloaded before either branch. A recurring timer starts
                // counting again at once, and a one-shot timer keeps a full count for a later
                // Activate.
                if (c.IsRecurring) c.Activate();
                else c.Deactivate();
            }
            else if (c.IsActive())
            {
                if (c.MillisecondsLeft < 1) c.Trigger();
                else c.MillisecondsLeft -= world.Delta;
            }
        }
    }

    /// <summary>
    /// Needs both a TriggerColliderComponent and a PhysicsComponent on the entity.
    /// </summary>
    public class TriggerColliderSystem : EntityProcessingSystem
    {
        public TriggerColliderSystem()
            : base(typeof(TriggerColliderComponent), typeof(PhysicsComponent))
        { }

        /// <summary>
        /// One delegate instance per system, so the instance removed in OnRemoved matches the one
        /// added in OnAdded.
        /// </summary>
        OnCollisionEventHandler _collisionHandler = new OnCollisionEventHandler(OnTriggerCollision);
        public override void OnAdded(Entity e)
        {
            PhysicsComponent c = e.GetComponent<PhysicsComponent>();
            // Wires this entity's physics collisions to OnTriggerCollision. This handler is
            // removed again in OnRemoved.
            c.CollisionHandler += _collisionHandler;
        }

        public override void OnRemoved(Entity e)
        {
            PhysicsComponent c = e.GetComponent<PhysicsComponent>();
            c.CollisionHandler -= _collisionHandler;
        }

        /// <summary>
        /// The collision callback only marks the collider. Its actions run here, in the normal
        /// entity update, rather than during the physics step.
        /// </summary>
        public override void Process(Entity entity)
        {
            TriggerColliderComponent c = entity.GetComponent<TriggerColliderComponent>();
            if (c.WasTriggered())
            {
                TriggerSystem.ExecuteTriggerActions(c, entity, world);

                // If this is a recurring collider, reactivate it. Else, deactivate it.
                if (c.IsRecurring) c.Activate();
                else c.Deactivate();
            }
        }

        /// <summary>
        /// Runs for a contact involving a body whose PhysicsComponent has this handler attached.
        /// </summary>
        public static bool OnTriggerCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // Nothing ever changes this, so the handler always returns true and never cancels the
            // contact.
            bool result = true;
            // While the global ignore flag is set, contacts pass through without marking any
            // trigger.
            if (!Globals.Misc.IGNORE_COLLISION_EVENTS)
            {
                Entity e1 = fixtureA.Body.UserData as Entity;
                Entity e2 = fixtureB.Body.UserData as Entity;

                // A contact where either body's UserData is not an Entity is ignored.
                if (e1 != null && e2 != null)
                {
                    // The collider is taken from the first entity if it has one, otherwise from
                    // the second.
                    TriggerColliderComponent collider = e1.GetComponent<TriggerColliderComponent>() ?? e2.GetComponent<TriggerColliderComponent>();
                    // The collider matches when its tag equals either entity's tag, or when the
                    // tag is "magnet" and either entity is in the "magnet" group. An empty tag
                    // matches any contact, because && binds tighter than || in the grouped test.
                    if (collider.CollidableTag == e1.Tag || collider.CollidableTag == e2.Tag ||
                        (collider.CollidableTag == "magnet"
                        && (e1.Group == "magnet" || e2.Group == "magnet")
                        || String.IsNullOrEmpty(collider.CollidableTag)))
                    {
                        // This only marks the collider; TriggerColliderSystem.Process runs the
                        // actions on a later pass.
                        collider.Trigger();
                    }
                }
            }
            return result;
        }
    }
}
