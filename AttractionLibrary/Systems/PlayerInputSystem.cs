/*
 * Turns gamepad or keyboard-and-mouse input into movement, jumping, animation and magnet forces
 * for the entity that carries a PlayerInputComponent. Begin samples the devices once per pass,
 * Process reads them against the previous samples that End stores, so edge-triggered presses
 * depend on that Begin, Process, End order. Process drives the wheel motor of the player's rebuilt
 * body and runs a small state machine (Idle, Running, Sprinting, Jumping, Floating, Landing)
 * through setInputState. It then locks nearby magnet entities with GetMagnetTarget and pushes or
 * pulls them with updateMagnet. The push and pull flags, the idle timer and the previous magnet
 * axis persist across frames in fields, and a death timer in Globals respawns the player by
 * rebuilding its body.
 */
using Artemis;
using AttractionLibrary;
using AttractionLibrary.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Sprite = AttractionLibrary.Sprite;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Audio;
using AttractionLibrary.Systems;
using Microsoft.Xna.Framework.GamerServices;

namespace AttractionLibrary.Systems
{
    /// <summary>
    /// Artemis calls Process for each entity with a PlayerInputComponent; the per-frame fields
    /// below are shared by every entity processed, so they describe one player at a time.
    /// </summary>
    public class PlayerInputSystem : EntityProcessingSystem
    {
        /// <summary>
        /// Last aim direction in radians from Maths.V2ToAngle; it only changes when the aim vector
        /// is longer than 0.1, so it keeps the previous angle once the stick is released.
        /// </summary>
        private float _aimAngle;
        /// <summary>
        /// Time in the current idle phase, grown by world.Delta milliseconds on every Process call
        /// and reset on entering Idle or switching idle clips; compared with IDLE_DELAY.
        /// </summary>
        private TimeSpan _startIdle;
        /// <summary>
        /// These two mirror the sign of MagAxis: Process sets at most one of them and clears both
        /// when MagAxis is zero, and updateMagnet only computes force for the one that is set.
        /// </summary>
        private bool _pushing;
        private bool _pulling;

        /// <summary>
        /// Query for entities carrying MagnetComponent, SpriteComponent and PhysicsComponent, built
        /// in Initialize; GetMagnetTarget clears and refills the bag each frame instead of
        /// allocating a new one.
        /// </summary>
        private Aspect _magAspect;
        private Bag<Entity> _magEntities;

        private SpriteManager _sm;
        private ContentManager _cm;
        private List<Entity> _magnetBeamEntities;

        /// <summary>
        /// MagAxis from the previous Process call; a rise from below 0.1 triggers the magnet sound.
        /// </summary>
        private float prevMagAxis;

        /// <summary>
        /// Clips picked at random once the player has been breathing idle for IDLE_DELAY.
        /// </summary>
        private string[] _idleAnims = { "player_idle1", "player_idle2", "player_idle3" };

        private Random rand = new Random();

        private FarseerPhysics.Common.HashSet<Fixture> _touchingGround = new FarseerPhysics.Common.HashSet<Fixture>();

        #region ctor

        /// <summary>
        /// CreateStream loads a texture through _cm, which only the two-argument constructor sets.
        /// </summary>
        public PlayerInputSystem() : base(typeof(PlayerInputComponent))
        {
            _magnetBeamEntities = new List<Entity>(256);
            _particleEntities = new List<Entity>(256);
        }

        public PlayerInputSystem(SpriteManager sm, ContentManager cm) : base(typeof(PlayerInputComponent))
        {
            _sm = sm;
            _cm = cm;
            _magnetBeamEntities = new List<Entity>(256);
            _particleEntities = new List<Entity>(256);
            mousePosition = new Point();
            area = new Rectangle();
        }

        /// <summary>
        /// GetMagnetTarget relies on the bag and aspect made here, so this must run before the
        /// first Process.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _magEntities = new Bag<Entity>(512);
            _magAspect = Aspect.All(typeof(MagnetComponent), typeof(SpriteComponent), typeof(PhysicsComponent));
        }

        #endregion

        #region properties

        /// <summary>
        /// Static pass-through to Globals.Player.SPAWN_POSITION, the point Process moves the player
        /// to on respawn and on the retry button.
        /// </summary>
        public static Vector2 SpawnPosition
        {
            get { return Globals.Player.SPAWN_POSITION; }
            set { Globals.Player.SPAWN_POSITION = value; }
        }

        #endregion properties

        #region Begin
        /// <summary>
        /// Device snapshots: the current ones are taken in Begin and the _prev ones are copied in
        /// End, so a press is seen as down now and up in the previous pass.
        /// </summary>
        private GamePadState gpState;
        private GamePadState _prevGpState;
        private KeyboardState kbState, _prevKbState;
        private MouseState msState, _prevMsState;

        /// <summary>
        /// Last contact normal component on each axis and the fixture that produced it, written by
        /// ApplyNormalForce and cleared by RemoveNormalForce.
        /// </summary>
        private MagnetNormalHelper _normalX;
        private MagnetNormalHelper _normalY;

        private Camera2D camera;

        /// <summary>
        /// Beam particle entities created once by CreateStream and reused afterwards; 256 is only
        /// the initial capacity.
        /// </summary>
        private List<Entity> _particleEntities;

        /// <summary>
        /// True while either magnet mode is active; GetMagnetTarget locks nothing when it is false.
        /// </summary>
        private bool magetting()
        {
            return _pushing || _pulling;
        }

        /// <summary>
        /// Gets available Magnet entities that are within the mag beam distance.
        /// </summary>
        /// <param name="inputAngle"> The angle the mag beam is aimed.</param>
        /// <param name="playerPhysics"> Physics Component of Player entity.</param>
        private void GetMagnetTarget(float inputAngle, PhysicsComponent playerPhysics, PlayerInputComponent input)
        {
            // Squared range so it can be compared with Vector2.DistanceSquared without a square
            // root; e.g. a MAXMAGDISTANCE of 5 gives 25, so a magnet 4 units away (16) stays and
            // one 6 away (36) is dropped.
            float distanceMagnitude = (float)Globals.Physics.MAXMAGDISTANCE * (float)Globals.Physics.MAXMAGDISTANCE;

            // First pass prunes existing locks that are disabled, lack physics or have left the
            // range; selection in both passes depends only on distance and enabled flags.
            for (int i = 0; i < input.LockedTargets.Count; i++)
            {
                Entity magnetEntity = input.LockedTargets[i];

                PhysicsComponent magPhysics = magnetEntity.GetComponent<PhysicsComponent>();
                ParticleComponent particle = magnetEntity.GetComponent<ParticleComponent>();
                if (magnetEntity.Enabled == false || magPhysics == null)
                {
                    input.LockedTargets.Remove(input.LockedTargets[i]);
                   
                    // Step back because Remove shifts the next target into slot i; without this
                    // the loop would skip that target.
                    i -= 1;
                    continue;
                }
                float distance = Vector2.DistanceSquared(magPhysics.Position, playerPhysics.Position);
                if (distance > distanceMagnitude)
                {
                    input.LockedTargets.Remove(input.LockedTargets[i]);
                    
                    i -= 1;
                }
            }

            // Second pass adds every enabled, in-range magnet that is not already locked.
            _magEntities.Clear();
            world.EntityManager.GetEntities(_magAspect, ref _magEntities);
            foreach (Entity entity in _magEntities)
            {
                if(entity == null)
                    continue;
                MagnetComponent mag = entity.GetComponent<MagnetComponent>();
                SpriteComponent sprite = entity.GetComponent<SpriteComponent>();
                PhysicsComponent magPhysics = entity.GetComponent<PhysicsComponent>();

                if (mag == null
                    || sprite == null
                    || magPhysics == null)
                    continue;

                // && binds tighter than ||, so this reads (body exists and is disabled) or entity
                // disabled or already locked; a magnet with no body passes the first test.
                if (magPhysics.PhysicsBody != null
                    && !magPhysics.PhysicsBody.Enabled
                    || entity.Enabled == false
                    || input.LockedTargets.Contains(entity))
                    continue;

                float distance = Vector2.DistanceSquared(magPhysics.Position, playerPhysics.Position);

                // While neither pushing nor pulling nothing is locked; Process also clears the
                // locks when MagAxis is zero.
                if (distance > distanceMagnitude
                    || magetting() == false)
                    continue;

                // Newly locked magnets get a white tint.
                sprite.TintColor = Color.White;
                input.LockedTargets.Add(entity);
            }
        }

        private Point mousePosition;
        /// <summary>
        /// Checks if mouse cursor is over entity sprite. Uses bounding box.
        /// </summary>
        /// <param name="s">Entity sprite.</param>
        /// <param name="pos">Entity position.</param>
        /// <returns>Returns true if mouse cursor is over entity.</returns>
        public bool IsMouseOver(SpriteComponent s, Vector2 pos)
        {
            
            // Mouse coordinates come from the snapshot taken in Begin, so pos must be in the same
            // screen-pixel space.
            mousePosition.X = msState.X;
            mousePosition.Y = msState.Y;

            // Builds a box of size s.Area centred on pos in the reused area field; e.g. pos
            // (100,50) and Area (20,10) give x 90, y 45, width 20, height 10.
            area.X = (int)(pos.X - (s.Area.X / 2));
            area.Y = (int)(pos.Y - (s.Area.Y / 2));
            area.Width = (int)s.Area.X;
            area.Height = (int)s.Area.Y;
            if (area.Contains(mousePosition))
                return true;
            else
                return false;
        }

        Rectangle area;

        private float getMagForce(float magStrength, Body character, PhysicsComponent magPhysics, float holdTime)
        {
            // A zero strength returns early, so a magnet acts in only one mode when its other
            // strength is zero.
            if (magStrength == 0f) { return 0; }
            // Inverse-square falloff: PERMEABILITY times strength divided by (FALLOFF times pi
            // times d squared), d being the player-to-magnet distance, passed through Maths.Clamp
            // with MINMAGFORCE and MAXMAGFORCE as bounds.
            float magConCalc = Maths.Clamp(Globals.Physics.MINMAGFORCE, (float)((Globals.Physics.PERMEABILITY * magStrength) /
                    (Globals.Physics.FALLOFF * Math.PI * Vector2.DistanceSquared(character.Position, magPhysics.Position))), Globals.Physics.MAXMAGFORCE);
            // holdTime is the magnet axis, signed by the caller so the result is positive in both
            // modes; e.g. a clamped value of 2 with a half-pressed trigger (0.5) gives 1.
            return magConCalc * holdTime;
        }

        /// <summary>
        /// Applies equal and opposite impulses between the player and each locked target; a zero
        /// axis returns at once, so released controls leave every body untouched.
        /// </summary>
        private void updateMagnet(Entity player, float magAxis)
        {
            if (magAxis == 0)
                return;

            PhysicsComponent playerPhy = player.GetComponent<PhysicsComponent>();
            Body character = playerPhy.PhysicsBody;
            PlayerInputComponent playerInput = player.GetComponent<PlayerInputComponent>();

            if (playerInput.LockedTargets.Count > 0)
            {
                foreach (Entity entity in playerInput.LockedTargets)
                {
                    PhysicsComponent physics = entity.GetComponent<PhysicsComponent>();
                    MagnetComponent mag = entity.GetComponent<MagnetComponent>();
                    ParticleComponent particle = entity.GetComponent<ParticleComponent>();
                    SpriteComponent sprite = entity.GetComponent<SpriteComponent>();

                    if (physics == null || mag == null)
                        continue;

                    // Vector from player to magnet; for circles it is reversed to point from the
                    // magnet toward the player, so pushing moves the player away. The target body
                    // must exist and have a fixture, since the first fixture's shape decides the
                    // branch.
                    Vector2 direction = physics.Position - playerPhy.Position;
                    if(physics.PhysicsBody.FixtureList[0].ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle)
                        direction = -direction;
                    else
                    {
                        // Flat magnets act only from their face: normalToRect is the length-1
                        // vector from Maths.AngleToV2 at the body's rotation plus pi/2.
                        var normalToRect = Maths.AngleToV2(physics.Rotation + MathHelper.PiOver2, 1);
                        // Angle from a point two units behind the face, against the normal, to the
                        // player, negated before it is combined with the rotation below.
                        var rectRotToPlayer = -Maths.V2ToAngle((playerPhy.Position - (physics.Position - (normalToRect * 2))));
                        // Squared length of the part of direction lying along the face, i.e.
                        // direction minus its projection on the normal.
                        var distPlaneTo = (direction - Vector2.Multiply(normalToRect, Vector2.Dot(direction, normalToRect))).LengthSquared();
                        float sangle = MathHelper.WrapAngle(3.0f * MathHelper.PiOver2 - physics.Rotation - rectRotToPlayer);
                        // sangle combines the body's rotation with the angle toward the player,
                        // wrapped to the range -pi to pi; outside plus or minus
                        // TRIANGLE_MAG_EFFECT_ANGLE this target gets no force this frame.
                        if (sangle > Globals.Physics.TRIANGLE_MAG_EFFECT_ANGLE || sangle < -Globals.Physics.TRIANGLE_MAG_EFFECT_ANGLE)
                            continue;
                        // Near the face's centre line (along-face offset squared up to 1.8, about
                        // 1.34 units) the force follows the normal; farther out it follows the
                        // reversed player-to-magnet vector.
                        if (distPlaneTo <= 1.8f)
                            direction = normalToRect;
                        else
                            direction = -direction;
                    }

                    // After normalising only the direction remains, so the force's size comes from
                    // getMagForce alone.
                    direction.Normalize();

                    float distance = Vector2.Distance(character.Position, physics.Position);

                    // Beyond MAXMAGDISTANCE only magnets with a repel or attract strength above 32
                    // still act, and only up to MAXBIGMAGDISTANCE.
                    if (distance > Globals.Physics.MAXMAGDISTANCE &&
                        (mag.RepelMagnetStrength <= 32f && mag.AttractMagnetStrength <= 32f || distance > Globals.Physics.MAXBIGMAGDISTANCE))
                        continue;
                    
                    float repelForceMag = 0;
                    float attractForceMag = 0;
                    // Force is computed only for the active mode; the other stays zero.
                    if (_pushing)
                        repelForceMag = getMagForce(mag.RepelMagnetStrength, character, physics, magAxis);

                    if (_pulling)
                        attractForceMag = getMagForce(mag.AttractMagnetStrength, character, physics, -magAxis);

                    Vector2 force = Vector2.Zero;

                    // Pushing adds force along direction and pulling subtracts it, so the two
                    // modes move the player in opposite senses for the same target.
                    if (magAxis > 0)
                    {
                        force += direction * repelForceMag;
                        if (particle != null)
                            particle.Enabled = true;
                    }
                    else if (magAxis < 0)
                    {
                        force -= direction * attractForceMag;
                        if (particle != null)
                            particle.Enabled = true;
                    }

                    // The player takes the force and a non-static target takes its negative, so
                    // static magnets move only the player.
                    character.ApplyLinearImpulse(force);
                    if (physics.PhysicsBody != null && physics.PhysicsBody.BodyType != BodyType.Static)
                        physics.PhysicsBody.ApplyLinearImpulse(force * -1);
                }
            }
        }
        #endregion Begin

        #region event and control

        /// <summary>
        /// Records each axis on which the contact's local normal is non-zero, together with
        /// fixtureB. Under Farseer's collision-handler convention a false result cancels the
        /// contact, which happens here when fixtureB's body belongs to the player entity.
        /// </summary>
        protected bool ApplyNormalForce(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (contact.Manifold.LocalNormal.X != 0)
            {
                _normalX._normal = contact.Manifold.LocalNormal.X;
                _normalX._fix = fixtureB;
            }
            if (contact.Manifold.LocalNormal.Y != 0)
            {
                _normalY._normal = contact.Manifold.LocalNormal.Y;
                _normalY._fix = fixtureB;
            }
            if(fixtureB.Body.UserData == (Entity)Globals.Entities.PLAYER)
                return false;
            return true;
        }

        /// <summary>
        /// Clears a recorded normal only if the separating fixture is the one that set it, so
        /// another fixture leaving leaves it intact.
        /// </summary>
        protected void RemoveNormalForce(Fixture fixtureA, Fixture fixtureB)
        {
            if (fixtureB == _normalX._fix)
            {
                _normalX._normal = 0;
                _normalX._fix = null;
            }
            if(fixtureB == _normalY._fix)
            {
                _normalY._normal = 0;
                _normalY._fix = null;
            }
        }

        /// <summary>
        /// Setting AnimationIndex makes that clip CurrentAnimation, so each block configures the
        /// clip named just before it. Times are TimeSpan ticks of 100 ns, e.g. 4166666 ticks is
        /// about 0.42 s.
        /// </summary>
        private void setupAnimations(Entity entity)
        {
            AnimationComponent animationComponent = entity.GetComponent<AnimationComponent>();

            animationComponent.AnimationPlayer.AnimationIndex = "player_run";
            animationComponent.CurrentAnimation.Repeat = true;
            animationComponent.CurrentAnimation.Begin_Repeat = TimeSpan.FromTicks(4166666);
            animationComponent.CurrentAnimation.End_Repeat = TimeSpan.FromTicks(11666666);

            // The jump clip starts at Start_Time and loops between Begin_Repeat and End_Repeat;
            // setInputState seeks to these marks for Floating and Landing.
            animationComponent.AnimationPlayer.AnimationIndex = "player_jump";
            animationComponent.CurrentAnimation.Repeat = true;
            animationComponent.CurrentAnimation.Start_Time = TimeSpan.FromTicks(3750000);
            animationComponent.CurrentAnimation.Begin_Repeat = TimeSpan.FromTicks(13750000);
            animationComponent.CurrentAnimation.End_Repeat = TimeSpan.FromTicks(30833333);

            animationComponent.AnimationPlayer.AnimationIndex = "player_sprint";
            animationComponent.CurrentAnimation.Repeat = true;
            animationComponent.CurrentAnimation.Begin_Repeat = TimeSpan.FromTicks(4166666);
            animationComponent.CurrentAnimation.End_Repeat = TimeSpan.FromTicks(11666666);

            // These idle clips play once; Process returns to breathing when they stop.
            animationComponent.AnimationPlayer.AnimationIndex = "player_idle";
            animationComponent.CurrentAnimation.Repeat = false;

            animationComponent.AnimationPlayer.AnimationIndex = "player_idle3";
            animationComponent.CurrentAnimation.Repeat = false;

            animationComponent.AnimationPlayer.AnimationIndex = "player_breathing";
            animationComponent.CurrentAnimation.Repeat = true;
            animationComponent.CurrentAnimation.Begin_Repeat = TimeSpan.FromTicks(0);
            animationComponent.CurrentAnimation.End_Repeat = TimeSpan.FromTicks(33333333);

            // Ends with a body rebuild at height 1.7, the same height used on respawn.
            buildPlayerBody(entity, 1.7f);
        }

        /// <summary>
        /// Shows a beam from pos1 to pos2 on the entity tagged magnetBeam, creating it and the
        /// pooled particle entities on first use, and tints the beam and the MAGBEAMTARGET marker
        /// by magnet mode.
        /// </summary>
        private void CreateStream(Vector2 pos1, Vector2 pos2, PlayerInputComponent input)
        {
            Entity magnetBeam = world.TagManager.GetEntity("magnetBeam");
            float width = Vector2.Distance(pos1, pos2);

            int distanceNumberOfParticles = 0;

            if (magnetBeam == null)
            {
                magnetBeam = this.world.CreateEntity();
                magnetBeam.Tag = "magnetBeam";
                magnetBeam.AddComponent<PhysicsComponent>(new PhysicsComponent(magnetBeam) { PhysicsShape = new FarseerPhysics.Collision.Shapes.PolygonShape(FarseerPhysics.Common.PolygonTools.CreateRectangle(width * .5f, 0.25f), 0.1f) });
                ParticleComponent particle = world.SystemManager.GetSystem<ParticleUpdateSystem>().GetParticleComponent(PARTICLETYPE.magBeam);
                magnetBeam.AddComponent<ParticleComponent>(particle);
                // Count is the beam range in display units divided by the first emitter's width,
                // each cast to int first, so the division rounds down; e.g. 400 over 30 gives 13.
                // The particle component is attached only to read that width and is removed right
                // after.
                distanceNumberOfParticles = (int)ConvertUnits.ToDisplayUnits(Globals.Physics.MAXMAGDISTANCE) / (int)((BoxEmitter)magnetBeam.GetComponent<ParticleComponent>().Effect.Effect.Emitters[0]).Width;
                magnetBeam.RemoveComponent<ParticleComponent>();

                // Particle entities are made only when the pool is empty, so later beam creations
                // reuse them; each starts disabled and attached to its body.
                if (_particleEntities.Count == 0)
                { 
                    for (int i = 0; i < distanceNumberOfParticles; i++)
                    {
                        Entity m_particle = this.world.CreateEntity();
                        m_particle.AddComponent<PhysicsComponent>(new PhysicsComponent(m_particle));
                        ParticleComponent m_particleComponent = world.SystemManager.GetSystem<ParticleUpdateSystem>().GetParticleComponent(PARTICLETYPE.magBeam);
                        m_particleComponent.Enabled = false;
                        m_particleComponent.AttachToBody = true;
                        m_particle.AddComponent<ParticleComponent>(m_particleComponent);
                        m_particle.Refresh();

                        _particleEntities.Add(m_particle);
                    }
                }

                magnetBeam.AddComponent<SpriteComponent>(new SpriteComponent(magnetBeam) { Sprite = new Sprite(_cm.Load<Texture2D>(@"Textures\GUI\magBeamTarget")) { Name = "magBeamTarget" }, Enabled = true });
                magnetBeam.Refresh();
            }

            PhysicsComponent physics = magnetBeam.GetComponent<PhysicsComponent>();
            // Runs on every call once the body exists: the first fixture is replaced by a 1 by 1
            // rectangle of density 0.5.
            if (physics.PhysicsBody != null)
            {
                // I need to rebuild the original shape so I can reflect off surfaces.
                physics.PhysicsBody.DestroyFixture(physics.PhysicsBody.FixtureList[0]);
                FarseerPhysics.Factories.FixtureFactory.AttachRectangle(1, 1, 0.5f, Vector2.Zero, physics.PhysicsBody);
            }
            SpriteComponent sprite = magnetBeam.GetComponent<SpriteComponent>();

            // Returning here skips placement and tinting, so the marker keeps its previous state
            // for very short beams.
            if (width < .125f)  
                return; // A bit smaller than three tiles 
            physics.IsSensor = true;
            // Beam faces along pos1 to pos2.
            physics.Rotation = Maths.V2ToAngle(pos2 - pos1);

            Vector2 diff = pos2 - pos1;
            diff.Normalize();
            diff *= 1.2f;     // Move original end fixture away so not to hit ground on creation.
            physics.Position = pos1 + diff;
            // The MAGBEAMTARGET marker is enabled and moved to pos2.
            Globals.Entities.MAGBEAMTARGET.Value.Enabled = true;
            Globals.Entities.MAGBEAMTARGET.Value.GetComponent<PhysicsComponent>().Position = pos2;
            Globals.Entities.MAGBEAMTARGET.Value.Refresh();

            if (sprite != null)
            {
                // Red while pushing, DodgerBlue while pulling; with neither, the marker sprite is
                // hidden and the beam turns white.
                if (_pushing)
                {
                    sprite.TintColor = Color.Red;
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().TintColor = Color.Red;
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().Enabled = true;
                }
                else if (_pulling)
                {
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().TintColor = Color.DodgerBlue;
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().Enabled = true;
                    sprite.TintColor = Color.DodgerBlue;
                }
                else
                {
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().TintColor = Color.White;
                    Globals.Entities.MAGBEAMTARGET.Value.GetComponent<SpriteComponent>().Enabled = false;
                    sprite.TintColor = Color.White;
                }
                sprite.Tile = false;
            }
        }

        /// <summary>
        /// Samples each device once per pass so every entity in Process sees the same snapshot; the
        /// gamepad index comes from Globals.Player.CONTROLLER.
        /// </summary>
        protected override void Begin()
        {
            base.Begin();

            gpState = GamePad.GetState((PlayerIndex)Globals.Player.CONTROLLER);
            kbState = Keyboard.GetState();
            msState = Mouse.GetState();
        }

        /// <summary>
        /// Replaces the player's body with a new rectangle jointed to the existing tire and jump
        /// sensor, then updates every reference to it; the old body and wheel joint are removed
        /// from the world first.
        /// </summary>
        private void buildPlayerBody(Entity player, float playerHeight)
        {
            PhysicsComponent physics = player.GetComponent<PhysicsComponent>();
            PlayerInputComponent input = player.GetComponent<PlayerInputComponent>();
            ModelComponent model = player.GetComponent<ModelComponent>();
            // Shifts the model to match the body, e.g. height 1.7 gives -0.4 - 0.85 = -1.25.
            model.CenterOffset.Y = -0.4f - playerHeight * 0.5f;
            World w = physics.PhysicsWorld;

            w.RemoveBody(physics.PhysicsBody);
            w.RemoveJoint(input.WheelJoint);

            // 0.6 wide, playerHeight tall, density 0, centred half the height from the tire along
            // -Y so the tire sits at one end of the body.
            Body playerBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(w, .6f, playerHeight, 0, input.Tire.Position - new Vector2(0, playerHeight * 0.5f), player);
            playerBody.UserData = player;
            playerBody.BodyType = BodyType.Dynamic;
            // Near-zero friction and fixed rotation keep the box upright and sliding; motion comes
            // from the tire motor.
            playerBody.Friction = .00001f;
            playerBody.FixedRotation = true;
            playerBody.Restitution = 0;
            // Body and tire ignore each other both ways so the joint is not fought by a contact.
            playerBody.IgnoreCollisionWith(input.Tire);
            input.Tire.IgnoreCollisionWith(playerBody);

            // Motor joint whose MotorSpeed Process sets from MoveAxis; MAXTORQUE caps how hard it
            // drives.
            FarseerPhysics.Dynamics.Joints.RevoluteJoint rev = JointFactory.CreateRevoluteJoint(w, playerBody, input.Tire, Vector2.Zero);
            rev.MaxMotorTorque = Globals.Player.MAXTORQUE;
            rev.MotorEnabled = true;

            Body jumpSensor = input.JumpSensor;
            // The jump sensor is placed 0.3 units from the tire along +Y and pinned to the body;
            // CanJump reads its contacts.
            jumpSensor.Position = input.Tire.Position + new Vector2(0, .3f);
            jumpSensor.IgnoreCollisionWith(input.Tire);
            JointFactory.CreateRevoluteJoint(w, playerBody, jumpSensor, Vector2.Zero);
            input.Tire.IgnoreCollisionWith(playerBody);
            input.JumpSensor.IgnoreCollisionWith(playerBody);

            // Stores the new body and joint so Process and setInputState use them.
            input.PlayerBody = playerBody;
            input.WheelJoint = rev;
            input.JumpSensor = jumpSensor;
            physics.PhysicsBody = playerBody;
            physics.CollisionGroup = Category.Cat5;

            // camera is set in OnAdded before setupAnimations calls this, so the first build is
            // already tracked.
            if (camera != null)
                camera.TrackingBody = playerBody;

            playerBody.LinearDamping = (float)Globals.Player.LINEARDAMPING;
        }

        /// <summary>
        /// Switches the player to a new input state and starts the matching animation.
        /// </summary>
        /// <param name="entity">Player Entity.</param>
        /// <param name="state">The new input state.</param>
        private void setInputState(Entity entity, PLAYERINPUTSTATE state)
        {
            PlayerInputComponent input = entity.GetComponent<PlayerInputComponent>();
            // Re-requesting the current state does nothing, so callers can ask every frame without
            // restarting clips.
            if (input.PlayerInputState == state)
                return;

            AnimationComponent animationComponent = entity.GetComponent<AnimationComponent>();
            PhysicsComponent physics = entity.GetComponent<PhysicsComponent>();
            ModelComponent model = entity.GetComponent<ModelComponent>();

            TimeSpan elapsed;

            // Guards on the state being left: a refused change returns before PlayerInputState is
            // updated, so Process retries it next frame.
            switch (input.PlayerInputState)
            {
                case PLAYERINPUTSTATE.Jumping:
                    TimeSpan toJump = animationComponent.AnimationPlayer.Elapsed;
                    // TimeSpan.Milliseconds is the millisecond component, not the total; while it
                    // is below 125 Jumping is not left.
                    if (toJump.Milliseconds < 125)
                        return;
                    break;
                case PLAYERINPUTSTATE.Landing:
                    // Landing is not cut into Idle while its clip is still playing.
                    if (state == PLAYERINPUTSTATE.Idle && animationComponent.AnimationPlayer.IsRunning)
                        return;
                    break;
                case PLAYERINPUTSTATE.Idle:
                case PLAYERINPUTSTATE.Sprinting:
                case PLAYERINPUTSTATE.Floating:
                default:
                    break;
            }

            switch (state)
            {
                case PLAYERINPUTSTATE.Idle:
                    // Resets the idle timer so the IDLE_DELAY count starts fresh.
                    _startIdle = TimeSpan.Zero;
                    animationComponent.AnimationPlayer.AnimationIndex = "player_breathing";
                    animationComponent.AnimationPlayer.Start();
                    break;
                case PLAYERINPUTSTATE.Running:
                    // Run and sprint share the same loop window, so switching between them carries
                    // the elapsed time over and keeps the stride in step.
                    elapsed = TimeSpan.Zero;
                    if (animationComponent.AnimationPlayer.AnimationIndex == "player_sprint")
                        elapsed = animationComponent.AnimationPlayer.Elapsed;
                    animationComponent.AnimationPlayer.AnimationIndex = "player_run";
                    animationComponent.AnimationPlayer.Start();
                    animationComponent.AnimationPlayer.Update(elapsed);
                    break;
                case PLAYERINPUTSTATE.Sprinting:
                    elapsed = TimeSpan.Zero;
                    if (animationComponent.AnimationPlayer.AnimationIndex == "player_run")
                        elapsed = animationComponent.AnimationPlayer.Elapsed;
                    animationComponent.AnimationPlayer.AnimationIndex = "player_sprint";
                    animationComponent.AnimationPlayer.Start();
                    animationComponent.AnimationPlayer.Update(elapsed);
                    break;
                case PLAYERINPUTSTATE.Jumping:
                    // The jump impulse is applied only on entering Jumping, so one press gives one
                    // impulse.
                    input.PlayerBody.ApplyLinearImpulse(new Vector2(0, Globals.Player.JUMPFORCE));
                    animationComponent.AnimationPlayer.AnimationIndex = "player_jump";
                    animationComponent.AnimationPlayer.Repeat = true;
                    animationComponent.AnimationPlayer.Start();
                    break;
                case PLAYERINPUTSTATE.Floating:
                    // Walking off an edge enters Floating without the jump clip; it switches and
                    // advances by Begin_Repeat to go straight to the loop.
                    if (animationComponent.CurrentAnimation.Name != "player_jump")
                    {
                        animationComponent.AnimationPlayer.AnimationIndex = "player_jump";
                        animationComponent.AnimationPlayer.Repeat = true;
                        animationComponent.AnimationPlayer.Update(animationComponent.CurrentAnimation.Begin_Repeat);
                    }
                    if (!animationComponent.AnimationPlayer.IsRunning)
                        animationComponent.AnimationPlayer.Start();
                    break;
                case PLAYERINPUTSTATE.Landing:
                    // Landing plays the jump clip once from End_Repeat, the part after the loop.
                    animationComponent.AnimationPlayer.AnimationIndex = "player_jump";
                    animationComponent.AnimationPlayer.Repeat = false;
                    animationComponent.AnimationPlayer.Update(animationComponent.CurrentAnimation.End_Repeat);
                    break;
                default:
                    break;
            }
            // Reached only when no guard above returned.
            input.PlayerInputState = state;
        }

        /// <summary>
        /// Moves value toward target by at most maxStep without overshooting; e.g. 1.0 toward 1.745
        /// with step 0.25 gives 1.25, and later steps give 1.5, then 1.745.
        /// </summary>
        private float ChangeTowards(float value, float target, float maxStep)
        {
            float d = target - value;
            if (d < 0f) // If we need to go down
            {
                if (-d <= maxStep)
                    return target; // We'll reach the target during this step
                return value - maxStep; // take small step towards target
            }
            else // If we need to go up
            {
                if (d <= maxStep)
                    return target; // We'll reach the target during this step
                return value + maxStep; // take small step towards target
            }
        }

        /// <summary>
        /// Updates player input, magnet targets, sprite rotation and animations based on state.
        /// </summary>
        /// <param name="entity">Player Entity.</param>
        public override void Process(Entity entity)
        {
            // world.Delta is treated as milliseconds here and in the death timer.
            _startIdle += TimeSpan.FromMilliseconds(world.Delta);

            PlayerInputComponent input = entity.GetComponent<PlayerInputComponent>();
            ParticleComponent particle = entity.GetComponent<ParticleComponent>();
            PhysicsComponent physics = entity.GetComponent<PhysicsComponent>();
            ModelComponent model = entity.GetComponent<ModelComponent>();
            AnimationComponent animationComponent = entity.GetComponent<AnimationComponent>();

            // While dead, input is ignored, the bodies are disabled and DEAD_TIME grows until it
            // passes DEATH_DURATION.
            if(Globals.Player.KILLED)
            {
                particle.Enabled = false;
                Globals.Controls.IGNORE_INPUT = true;
                Globals.Player.DEAD_TIME.Value = Globals.Player.DEAD_TIME.Value + base.World.Delta;
                Globals.Entities.PLAYER.Value.GetComponent<PhysicsComponent>().PhysicsBody.Enabled = false;
                // Checked so the sensor and tire are disabled once rather than every frame.
                if(input.JumpSensor.Enabled)
                {
                    input.JumpSensor.Enabled = false;
                    input.Tire.Enabled = false;
                }

                // Respawn: move to spawn, re-enable parts, rebuild the body, then zero velocities
                // on the new body and the tire so no momentum carries over.
                if(Globals.Player.DEAD_TIME.Value > Globals.Player.DEATH_DURATION)
                {
                    Globals.Player.KILLED = false;
                    Globals.Controls.IGNORE_INPUT = false;
                    input.UpdateLocation(Globals.Player.SPAWN_POSITION.Value);
                    physics.PhysicsBody.Enabled = true;
                    input.JumpSensor.Enabled = true;
                    input.Tire.Enabled = true;
                    buildPlayerBody(entity, 1.7f);
                    model.Visible = true;
                    Globals.Player.DEAD_TIME.Value = 0;
                    physics.PhysicsBody.LinearVelocity = Vector2.Zero;
                    physics.PhysicsBody.AngularVelocity = 0;
                    input.Tire.LinearVelocity = Vector2.Zero;
                    input.Tire.AngularVelocity = 0;
                }
            }

            // Nothing below runs until buildPlayerBody has set all four parts.
            if (input.JumpSensor == null || input.PlayerBody == null || input.Tire == null || input.WheelJoint == null)
                return;

            Manifold manifold;  // This is used for sparks when player hits ground.

            if (physics.PhysicsBody != null)
            {
                // Sparks appear only while moving faster than 3.5 in the positive X or Y direction
                // and in contact, placed at the first contact's first manifold point; when fast
                // without such a contact they keep their previous state.
                if (physics.PhysicsBody.LinearVelocity.X > 3.5f || physics.PhysicsBody.LinearVelocity.Y > 3.5f)
                {
                    if (physics.PhysicsBody.ContactList != null
                        && world.TagManager.GetEntity("sparks").GetComponent<PhysicsComponent>().PhysicsBody != null
                        && physics.PhysicsBody.ContactList.Contact.FixtureB.Body != null)
                    {
                        physics.PhysicsBody.ContactList.Contact.GetManifold(out manifold);
                        if (manifold.PointCount > 0)
                        {
                            world.TagManager.GetEntity("sparks").GetComponent<ParticleComponent>().Enabled = true;
                            world.TagManager.GetEntity("sparks").GetComponent<PhysicsComponent>().PhysicsBody.Position = physics.PhysicsBody.Position + manifold.Points[0].LocalPoint;
                        }
                    }
                }
                else
                {
                    world.TagManager.GetEntity("sparks").GetComponent<ParticleComponent>().Enabled = false;
                }
            }

            // The grounded test is taken once, before input, and used by the whole state machine
            // below.
            bool canJump = CanJump(physics.PhysicsWorld, input);

            if ((INPUTDEVICE)Globals.Player.INPUT_DEVICE == INPUTDEVICE.Gamepad)
            {
                // Zoom follows ZOOM_OUT edges, out on press and in on release; it sits outside the
                // IGNORE_INPUT check, so it also works while dead.
                if (gpState.IsButtonDown((Buttons)Globals.Controls.ZOOM_OUT) && !_prevGpState.IsButtonDown((Buttons)Globals.Controls.ZOOM_OUT))
                    this.world.SystemManager.GetSystem<TileRenderSystem>().CameraZoomOut();
                    
                if (!gpState.IsButtonDown((Buttons)Globals.Controls.ZOOM_OUT) && _prevGpState.IsButtonDown((Buttons)Globals.Controls.ZOOM_OUT))
                    this.world.SystemManager.GetSystem<TileRenderSystem>().CameraZoomIn();
            }

            // Per-frame inputs are cleared so a device branch only sets what is held; AimAxis is
            // not cleared and keeps its last value.
            input.MagAxis = 0;
            input.MoveAxis = 0;
            input.SprintButton = false;
            input.JumpButton = false;

            if (!Globals.Controls.IGNORE_INPUT)
            {
                if ((INPUTDEVICE)Globals.Player.INPUT_DEVICE == INPUTDEVICE.Gamepad)
                {
                    #region Xbox 360

                    float axis = 0;
                    if (gpState.IsButtonDown((Buttons)Globals.Controls.SPRINTBUTTON))
                        Globals.Controls.SPRINTING = true;
                    else
                        Globals.Controls.SPRINTING = false;

                    // Moving needs MOVELEFT or MOVERIGHT held; the left stick's X gives only the
                    // magnitude, and right wins when both are held.
                    if (gpState.IsButtonDown((Buttons)Globals.Controls.MOVELEFT))
                        axis = -Math.Abs(gpState.ThumbSticks.Left.X);
                    if (gpState.IsButtonDown((Buttons)Globals.Controls.MOVERIGHT))
                        axis = Math.Abs(gpState.ThumbSticks.Left.X);

                    input.MoveAxis = axis;

                    if (((Buttons)Globals.Controls.AIMSTICK) == Buttons.RightStick)
                        input.AimAxis = gpState.ThumbSticks.Right;
                    else if (((Buttons)Globals.Controls.AIMSTICK) == Buttons.LeftStick)
                        input.AimAxis = gpState.ThumbSticks.Left;

                    input.AimAxis = new Vector2(input.AimAxis.X, -input.AimAxis.Y); // Change y axis for screen coords.

                    // Retry Level button.
                    if (gpState.IsButtonDown((Buttons)Globals.Controls.RETRY))
                        input.UpdateLocation(Globals.Player.SPAWN_POSITION.Value);

                    // Jump counts only on the pass the button goes down.
                    if (gpState.IsButtonDown((Buttons)Globals.Controls.JUMPBUTTON) &&
                        !_prevGpState.IsButtonDown((Buttons)Globals.Controls.JUMPBUTTON))
                        input.JumpButton = true;

                    float leftAxis = 0;
                    float rightAxis = 0;

                    // Trigger curve t + t squared - 0.25, clamped to 0..1, gives a dead zone below
                    // about 0.21: t 0.2 gives 0, t 0.5 gives 0.5, t 1 gives 1 (from 1.75).
                    leftAxis = gpState.Triggers.Left;
                    leftAxis += (leftAxis * leftAxis) - .25f;
                    leftAxis = MathHelper.Clamp(leftAxis, 0, 1);

                    rightAxis = gpState.Triggers.Right;
                    rightAxis += (rightAxis * rightAxis) - .25f;
                    rightAxis = MathHelper.Clamp(rightAxis, 0, 1);
                    // The left trigger (pull, negative) wins over the right (push, positive).
                    if (leftAxis > 0)
                        input.MagAxis -= leftAxis;
                    else if (rightAxis > 0)
                        input.MagAxis += rightAxis;

                #endregion
                }
                else if ((INPUTDEVICE)Globals.Player.INPUT_DEVICE == INPUTDEVICE.KeyboardMouse)
                {
                    #region KeyboardMouse
                    Vector2 m_mousePos = new Vector2(msState.X, msState.Y);

                    // Aim is the world-space vector from the player to the mouse; camera comes
                    // from OnAdded.
                    Vector2 wOrigin = camera.ConvertScreenToWorld(m_mousePos);

                    input.AimAxis = new Vector2((wOrigin.X - physics.Position.X), (wOrigin.Y - physics.Position.Y));

                    if (kbState.IsKeyDown(Keys.LeftShift))
                        Globals.Controls.SPRINTING = true;
                    else
                        Globals.Controls.SPRINTING = false;

                    // Holding A and D together cancels to zero.
                    if (kbState.IsKeyDown(Keys.A))
                        input.MoveAxis -= 1f;
                    if (kbState.IsKeyDown(Keys.D))
                        input.MoveAxis += 1f;

                    if (kbState.IsKeyDown(Keys.Space) && !_prevKbState.IsKeyDown(Keys.Space))
                        input.JumpButton = true;

                    // Left button pulls and right pushes; left wins if both are pressed.
                    if (msState.LeftButton == ButtonState.Pressed)
                        input.MagAxis -= 1f;
                    else if (msState.RightButton == ButtonState.Pressed)
                        input.MagAxis += 1f;
                    #endregion
                }
            }

            // The sound plays whenever the previous axis was below 0.1, even if push was already
            // active.
            if (input.MagAxis > 0)
            {
                if (prevMagAxis < 0.1f)
                {
                    Globals.Misc.AUDIO_MANAGER.Value.PlaySound("magnet_woosh");
                }
                // Entering push restarts the effect with push colours and a scale growing from 100
                // to 450; the pull branch uses the reverse, 450 to 100.
                if (!_pushing)
                {
                    if (particle != null)
                    {
                        particle.Effect.Effect.Terminate();
                        particle.Enabled = true;
                        if (particle.Effect.Effect.Emitters[0].Modifiers.Count > 0)
                        {
                            particle.Effect.Effect.Emitters[0].ReleaseColour = ProjectMercury.ColourRange.Parse("[1,1];[0.5,0.5];[0.4,0.4]");
                            particle.Effect.Effect.Emitters[0].ReleaseScale = 100f;
                            (particle.Effect.Effect.Emitters[0].Modifiers[1] as ScaleInterpolator3).InitialScale = 100f;
                            (particle.Effect.Effect.Emitters[0].Modifiers[1] as ScaleInterpolator3).FinalScale = 450f;
                        }
                    }
                    _pushing = true;
                    _pulling = false;
                }
            }
            else if (input.MagAxis < 0)
            {
                if (!_pulling)
                {
                    // Here the sound check sits inside the mode change, so it plays only on
                    // switching into pull.
                    if (prevMagAxis < 0.1f)
                    {
                        Globals.Misc.AUDIO_MANAGER.Value.PlaySound("magnet_woosh");
                    }
                    if (particle != null)
                    {
                        particle.Effect.Effect.Terminate();
                        particle.Enabled = true;
                        if (particle.Effect.Effect.Emitters[0].Modifiers.Count > 0)
                        {
                            particle.Effect.Effect.Emitters[0].ReleaseColour = ProjectMercury.ColourRange.Parse("[0.0,0.0];[0.6,0.6];[1,1]");
                            particle.Effect.Effect.Emitters[0].ReleaseScale = 450f;
                            (particle.Effect.Effect.Emitters[0].Modifiers[1] as ScaleInterpolator3).InitialScale = 450f;
                            (particle.Effect.Effect.Emitters[0].Modifiers[1] as ScaleInterpolator3).FinalScale = 100f;
                        }
                    }

                    _pulling = true;
                    _pushing = false;
                }
            }
            else
            {
                // With no magnet input, locks are dropped and both modes end.
                particle.Enabled = false;
                input.LockedTargets.Clear();
                _pushing = false;
                _pulling = false;
            }

            // Axis noise within 0.01 of zero is snapped to zero so the state machine sees no
            // movement.
            if (input.MoveAxis > -0.01f && input.MoveAxis < 0.01f)
                input.MoveAxis = 0;

            // Aim vectors shorter than 0.1 (squared 0.01) are zeroed and leave _aimAngle
            // unchanged.
            if (input.AimAxis.LengthSquared() < 0.01f)
            {
                input.AimAxis = Vector2.Zero;
            }
            else
            {
                _aimAngle = Maths.V2ToAngle(input.AimAxis);
            }

            // Tire motor speed scales with MoveAxis, so a zero axis sets speed 0.
            if (Globals.Controls.SPRINTING)
                input.WheelJoint.MotorSpeed = input.MoveAxis * (float)Globals.Player.SPRINTSPEED;
            else
                input.WheelJoint.MotorSpeed = input.MoveAxis * (float)Globals.Player.SPEED;

            if (input.MoveAxis < -0.01)
            {
                // Turns the model by up to 0.25 rad per frame toward 100 degrees (1.745 rad) for
                // negative MoveAxis or 260 degrees (4.538 rad) for positive; going from one to the
                // other takes 12 frames.
                input.FacingRight = true;
                model.Rotation.Y = ChangeTowards(model.Rotation.Y, MathHelper.ToRadians(100), 0.25f);
            }
            else if(input.MoveAxis > 0.01)
            {
                input.FacingRight = false;
                model.Rotation.Y = ChangeTowards(model.Rotation.Y, MathHelper.ToRadians(260), 0.25f);
            }

            // Idle Animations
            if(input.PlayerInputState == PLAYERINPUTSTATE.Idle)
            {
                // After IDLE_DELAY ms of breathing one random idle clip plays once; when it stops,
                // the else branch returns to breathing and restarts the timer.
                if (animationComponent.AnimationPlayer.AnimationIndex == "player_breathing" && _startIdle.TotalMilliseconds >= (double)Globals.Misc.IDLE_DELAY)
                {
                    int index = rand.Next(_idleAnims.Length);
                    animationComponent.AnimationPlayer.AnimationIndex = _idleAnims[index];
                    animationComponent.AnimationPlayer.Repeat = false;
                    animationComponent.AnimationPlayer.Start();
                    _startIdle = TimeSpan.Zero;
                }
                else if(!animationComponent.AnimationPlayer.IsRunning)
                {
                    _startIdle = TimeSpan.Zero;
                    animationComponent.AnimationPlayer.AnimationIndex = "player_breathing";
                    animationComponent.AnimationPlayer.Start();
                }
            }
            // Saved after the sound checks above so they compare with last frame's value.
            prevMagAxis = input.MagAxis;

            // setInputState updates PlayerInputState at once, so a later call in the same case
            // sees the new state.
            switch (input.PlayerInputState)
            {
                case PLAYERINPUTSTATE.Idle:
                case PLAYERINPUTSTATE.Landing:
                    // Leaving the ground wins over everything; Landing falls back to Idle only
                    // after its clip stops.
                    if (!canJump)
                        setInputState(entity, PLAYERINPUTSTATE.Floating);
                    else if (input.JumpButton)
                        setInputState(entity, PLAYERINPUTSTATE.Jumping);
                    else if (input.MoveAxis != 0 && !Globals.Controls.SPRINTING)
                        setInputState(entity, PLAYERINPUTSTATE.Running);
                    else if (input.MoveAxis != 0 && Globals.Controls.SPRINTING)
                        setInputState(entity, PLAYERINPUTSTATE.Sprinting);
                    else if (input.PlayerInputState != PLAYERINPUTSTATE.Idle && !animationComponent.AnimationPlayer.IsRunning)
                        setInputState(entity, PLAYERINPUTSTATE.Idle);
                    break;
                case PLAYERINPUTSTATE.Running:
                case PLAYERINPUTSTATE.Sprinting:
                    // First picks Idle, Sprinting or Running from the axis and sprint flag, then
                    // leaving the ground or a jump press overrides it in the same frame; e.g. a
                    // jump press with the stick released goes Idle, then Jumping.
                    if (input.MoveAxis == 0)
                        setInputState(entity, PLAYERINPUTSTATE.Idle);
                    else if (Globals.Controls.SPRINTING)
                        setInputState(entity, PLAYERINPUTSTATE.Sprinting);
                    else
                        setInputState(entity, PLAYERINPUTSTATE.Running);

                    if (!canJump)
                        setInputState(entity, PLAYERINPUTSTATE.Floating);
                    else if (input.JumpButton)
                    {
                        if (canJump)
                            setInputState(entity, PLAYERINPUTSTATE.Jumping);
                    }
                    break;
                case PLAYERINPUTSTATE.Jumping:
                    // Jumping lasts until setInputState's 125 ms guard lets it pass to Floating.
                    setInputState(entity, PLAYERINPUTSTATE.Floating);
                    break;
                case PLAYERINPUTSTATE.Floating:
                    // Touching ground while floating starts Landing.
                    if (canJump)
                        setInputState(entity, PLAYERINPUTSTATE.Landing);
                    break;
                default:
                    break;
            }

            // Locks are refreshed before forces so updateMagnet acts on this frame's targets.
            GetMagnetTarget(_aimAngle, physics, input);
            updateMagnet(entity, input.MagAxis);

            // In the air MoveAxis adds a sideways impulse every frame, at INAIRSPRINTSPEED when
            // sprinting and INAIRSPEED otherwise.
            switch (input.PlayerInputState)
            {
                case PLAYERINPUTSTATE.Jumping:
                case PLAYERINPUTSTATE.Floating:
                case PLAYERINPUTSTATE.Landing:
                    if (Globals.Controls.SPRINTING)
                        input.PlayerBody.ApplyLinearImpulse(new Vector2(input.MoveAxis * Globals.Player.INAIRSPRINTSPEED, 0));
                    else
                        input.PlayerBody.ApplyLinearImpulse(new Vector2(input.MoveAxis * Globals.Player.INAIRSPEED, 0));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks if the player is allowed to jump. Defaults to false otherwise.
        /// </summary>
        /// <param name="w">Farseer Physics World.</param>
        /// <param name="input">Player Input Component.</param>
        /// <returns>True when the jump sensor touches something.</returns>
        public bool CanJump(World w, PlayerInputComponent input)
        {
            if (input.JumpSensor == null)
                return false;

            // Farseer lists a contact once the bounding boxes overlap, so IsTouching is checked to
            // count only real touches.
            for (ContactEdge ce = input.JumpSensor.ContactList; ce != null; ce = ce.Next)
            {
                if (ce.Contact.IsTouching())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Casts 15 times MAXMAGDISTANCE along angle and returns the closest accepted hit, or the
        /// far end when nothing is hit; beam and sensor fixtures are skipped, and with
        /// hitMagnetsOnly only bodies with a MagnetComponent count.
        /// </summary>
        private Vector2 CastRay(World world, Vector2 pos, float angle, bool hitMagnetsOnly)
        {
            Vector2 dest = Maths.AngleToV2(angle, Globals.Physics.MAXMAGDISTANCE * 15) + pos;
            Vector2 returnValue = dest;
            world.RayCast(delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
            {
                if (fixture != null)
                {
                    // Each body hit must carry its Entity as UserData for this cast.
                    Entity e = (Entity)fixture.Body.UserData;
                    bool noMag = !String.Equals(e.Tag, "magnetBeam") && !fixture.IsSensor;
                    // noMag != false equals noMag, so both cases need a fixture that is neither
                    // the beam nor a sensor.
                    if ((noMag && !hitMagnetsOnly) || (hitMagnetsOnly && noMag != false && e.HasComponent<MagnetComponent>()))
                    {
                        returnValue = point;
                        return fraction;    // fraction must be returned for accurate ray cast
                    }
                }
                return -1; // A return value of -1 ignores this fixture
            }, pos, dest);
            return returnValue;
        }

        /// <summary>
        /// Casts distance along the normalised angle vector and returns the first entity hit that
        /// is not tagged player or magnetBeam and not a sensor, or null with hitPoint at the far
        /// end.
        /// </summary>
        private Entity CastRay(World world, Vector2 position, Vector2 angle, float distance, out Vector2 hitPoint)
        {
            angle.Normalize();
            Vector2 dest = position + angle * distance;
            Vector2 hit = dest;
            Entity target = null;
            world.RayCast(delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
            {
                if (fixture != null)
                {
                    Entity e = (Entity)fixture.Body.UserData;
                    if (!String.Equals(e.Tag, "player") && !String.Equals(e.Tag, "magnetBeam") && !fixture.IsSensor)
                    {
                        target = e;
                        hit = point;
                        return fraction;    // fraction must be returned for accurate ray cast
                    }
                }
                return -1; // A return value of -1 ignores this fixture
            }, position, dest);
            hitPoint = hit;
            return target;
        }

        #endregion event and control
        #region Helpers

        /// <summary>
        /// The camera is fetched before setupAnimations so buildPlayerBody can make it track the
        /// new body.
        /// </summary>
        public override void OnAdded(Entity e)
        {
            base.OnAdded(e);

            camera = this.world.SystemManager.GetSystem<TileRenderSystem>().Camera;
            setupAnimations(e);
        }

        #endregion Helpers
        #region End
        /// <summary>
        /// Stores this pass's snapshots for the next pass's edge checks, so it must run after
        /// Process.
        /// </summary>
        protected override void End()
        {
            base.End();
            _prevGpState = gpState;
            _prevKbState = kbState;
            _prevMsState = msState;
        }

        /// <summary>
        /// Under Farseer's collision-handler convention, returning false cancels contacts with
        /// sensor fixtures.
        /// </summary>
        private bool OnPlayerCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (fixtureB.IsSensor)
                return false;
            return true;
        }
        #endregion End
    }
}
