/*
 * Turns entities parsed from level XML into playable game objects by giving each one the Farseer
 * bodies, sprites, particles and collision categories it needs. LoadGameObject is the entry point.
 * It reads the entity's group and tag and routes the entity to CreateMagnet, CreateGround,
 * CreateWall or CreateAcceleratorField, then swaps in a particle component from the particle
 * system and moves sensor triggers to another category. CreatePlayer is called separately with the
 * physics world. It rebuilds the player as an upright rectangle body riding a motor-driven tire,
 * with a jump sensor and a separate sparks entity. The builders call Refresh after changing
 * components so the entity systems re-evaluate the entity.
 */
using System.Linq;

using Artemis;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

using AttractionLibrary.Animation;
using AttractionLibrary.Components;
using AttractionLibrary.Systems;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AttractionLibrary.Level
{
    public class GameObjectLoader
    {
        public EntityWorld World { get { return _world; } }
        private EntityWorld _world;
        private GroupManager _groupManager;
        private SystemManager _systemManager;
        public ContentManager ContentManager { get { return _contentManager; } }
        private ContentManager _contentManager;
        /// <summary>
        /// Fixed magnet size of 193 by 74.5 display units, converted once to simulation units.
        /// </summary>
        private readonly Vector2 _magnetSize = ConvertUnits.ToSimUnits(new Vector2(193f, 74.5f));
        public SpriteManager SpriteManager { get { return _spriteManager; } set { _spriteManager = value; } }
        private SpriteManager _spriteManager;

        /// <summary>
        /// Passes a null sprite manager, so the main constructor creates a new one over the same
        /// content manager.
        /// </summary>
        public GameObjectLoader(EntityWorld world, ContentManager content) : this(world, content, null) { }

        /// <summary>
        /// Instantiates GameObjectLoader class.
        /// </summary>
        /// <param name="world"></param>
        /// <param name="content"></param>
        public GameObjectLoader(EntityWorld world, ContentManager content, SpriteManager sprite)
        {
            _contentManager = content;
            _world = world;
            // Group and system managers are cached from the world once; LoadGameObject reads each
            // entity's group through _groupManager.
            _groupManager = _world.GroupManager;
            _systemManager = _world.SystemManager;
            if (sprite != null) _spriteManager = sprite;
            else _spriteManager = new SpriteManager(_contentManager);
            Initialize();
        }

        private void Initialize()
        {
            
        }

        /// <summary>
        /// Loads entity that has been parsed from XML.
        /// </summary>
        /// <param name="entity"></param>
        public void LoadGameObject(Entity entity)
        {
            // The group decides which builder runs. An entity outside the four handled groups gets
            // only the particle and trigger handling below.
            var group = _groupManager.GetGroupOf(entity);
            var tag = entity.Tag;
            var physics = entity.GetComponent<PhysicsComponent>();
            // Entities tagged fake_door only move their physics component to Cat6 and return
            // before any other handling, including particle replacement.
            if (tag == "fake_door") { physics.CollisionGroup = Category.Cat6; return; }
                switch (group)
                {
                    case "magnet":
                        CreateMagnet(entity);
                        break;
                    case "ground":
                        CreateGround(entity);
                        break;
                    case "magnet_wall":
                        CreateWall(entity);
                        break;
                    case "accelerator_field":
                        CreateAcceleratorField(entity);
                        break;
                    default:
                        break;
                }
            // Runs after the group builder, so builders such as CreateMagnet still see the parsed
            // sprite before CreateParticle may remove it.
            if (entity.HasComponent<ParticleComponent>()) CreateParticle(entity);
            // Sensor triggers still in Cat1 are moved to Cat4. Non-sensor triggers, and triggers
            // already in another category, keep theirs.
            if (physics != null && entity.HasComponent<TriggerColliderComponent>())
                if (physics.CollisionGroup == Category.Cat1 && physics.IsSensor)
                    physics.CollisionGroup = Category.Cat4;
        }

        /// <summary>
        /// Only tints the sprite, with two colours that share one RGB value and differ in alpha
        /// (127 and 179). Refresh runs even when there is no sprite.
        /// </summary>
        private Entity CreateAcceleratorField(Entity e)
        {
            var sprite = e.GetComponent<SpriteComponent>();
            if (sprite != null)
            {
                sprite.TintColor1 = new Color(18, 148, 230, 127);
                sprite.TintColor2 = new Color(18, 148, 230, 179);
            }
            e.Refresh();

            return e;
        }

        /// <summary>
        /// Applies the same two-alpha tinting as the accelerator field with a different RGB value,
        /// then moves the physics component to Cat3. CreatePlayer excludes Cat3 from what the tire
        /// collides with.
        /// </summary>
        private Entity CreateWall(Entity e)
        {
            var sprite = e.GetComponent<SpriteComponent>();
            if (sprite != null)
            {
                sprite.TintColor1 = new Color(230, 18, 93, 127);
                sprite.TintColor2 = new Color(230, 18, 93, 179);
            }
            e.Refresh();

            var physics = e.GetComponent<PhysicsComponent>();
            if (physics != null) physics.CollisionGroup = Category.Cat3;
            return e;
        }

        /// <summary>
        /// Rebuilds a parsed player entity into the controllable character. The position parsed
        /// into its physics component becomes the spawn point and the start of every new body. The
        /// old body is replaced by a rectangle riding a tire. Sprite, model and animation
        /// components are replaced. The player entity and tire body are published through Globals.
        /// </summary>
        public Entity CreatePlayer(World physicsWorld, Entity player)
        {
            // Sparks live on a separate entity with their own body parked at (-100, -100). Its
            // particle component comes from ParticleUpdateSystem by parsing the name sparks into
            // PARTICLETYPE.
            Entity sparks = _world.CreateEntity();
            PhysicsComponent sparksPhysics = new PhysicsComponent();
            sparksPhysics.PhysicsBody = new Body(physicsWorld);
            sparksPhysics.Position = new Vector2(-100, -100);
            ParticleComponent sparksParticle = _world.SystemManager.GetSystem<ParticleUpdateSystem>().GetParticleComponent(EnumTools.Parse<PARTICLETYPE>("sparks"));
            sparksParticle.Enabled = true;
            sparksParticle.Name = ("sparks");
            sparksParticle.AttachToBody = false;
            sparks.AddComponent<ParticleComponent>(sparksParticle);
            sparks.AddComponent<PhysicsComponent>(sparksPhysics);
            sparks.Tag = ("sparks");
            sparks.Refresh();
            PhysicsComponent playerPhysics = player.GetComponent<PhysicsComponent>();
            playerPhysics.CollisionGroup = Category.Cat5;
            playerPhysics.PhysicsWorld = physicsWorld;
            // Read before the body is replaced. This parsed position becomes PlayerInputSystem's
            // respawn point and the start of every body created below.
            var startPosition = playerPhysics.Position;
            PlayerInputSystem.SpawnPosition = startPosition;

            PlayerInputComponent player_input_component = new PlayerInputComponent();
            player.AddComponent(player_input_component);

            // The bubble effect is added disabled; nothing in this method enables it.
            ParticleComponent playerBubble = new ParticleComponent(PARTICLETYPE.playerBubble, true);
            playerBubble.Name = "playerBubble";
            playerBubble.Enabled = false;
            player.AddComponent<ParticleComponent>(playerBubble);

            // The body loaded from the level is removed from the physics world first, so it does
            // not stay behind as a second body once PhysicsBody is reassigned.
            if (playerPhysics.PhysicsBody != null) physicsWorld.RemoveBody(playerPhysics.PhysicsBody);
            // Rectangle 0.65 wide and 1.3 high with density 0, at the start position. Fixed
            // rotation keeps it upright, and its near-zero friction barely resists sliding.
            var playerBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(physicsWorld, 0.65f, 1.3f, 0.0f, startPosition, player);
            playerBody.UserData = player;
            playerBody.BodyType = BodyType.Dynamic;
            playerBody.Friction = 0.00001f;
            playerBody.FixedRotation = true;
            playerBody.Restitution = 0f;

            // Tire of radius 0.29 and density 2, centred 0.58 in +Y from the body. Its far edge is
            // at 0.58 + 0.29 = 0.87, past the rectangle's half height of 0.65, so it sticks out
            // 0.22 beyond the body.
            var tireBody = FarseerPhysics.Factories.BodyFactory.CreateCircle(physicsWorld, 0.29f, 2f, startPosition + (new Vector2(0.0f, 0.58f)), player);
            tireBody.UserData = player;
            tireBody.BodyType = BodyType.Dynamic;
            tireBody.FixedRotation = false;
            tireBody.Friction = (float)Globals.Player.FRICTION;
            tireBody.Restitution = 0f;
            tireBody.CollisionCategories = Category.Cat5;
            // The tire collides with every category except Cat3, the category CreateWall gives
            // walls.
            tireBody.CollidesWith = Category.All & ~Category.Cat3;

            // Published as globals so other code can reach the player entity and tire body
            // directly.
            Globals.Entities.PLAYER = player;
            Globals.Player.TIRE_PHYSICS_BODY = tireBody;

            // Player and tire should not collide with each other.
            playerBody.IgnoreCollisionWith(tireBody);
            tireBody.IgnoreCollisionWith(playerBody);

            // Distance joint between the two body origins. Farseer treats frequency 0 as rigid, so
            // the 0.58 spacing stays fixed.
            var playerDistanceJoint = JointFactory.CreateDistanceJoint(physicsWorld, playerBody, tireBody, Vector2.Zero, Vector2.Zero);
            playerDistanceJoint.DampingRatio = 1.0f;
            playerDistanceJoint.Frequency = 0.0f;

            // Revolute joint whose motor turns the tire. It is handed to PlayerInputComponent as
            // WheelJoint, and MaxMotorTorque caps the torque it can apply.
            var moveMotor = JointFactory.CreateRevoluteJoint(physicsWorld, playerBody, tireBody, Vector2.Zero);
            moveMotor.MaxMotorTorque = (float)Globals.Player.MAXTORQUE;
            moveMotor.MotorEnabled = true;

            // Jump sensor: a 0.3 by 0.2 sensor rectangle placed 0.3 in +Y from the tire centre. It
            // is pinned to the player body by a revolute joint and ignores the tire, so the tire
            // itself is not reported as a contact.
            var jumpSensor = FarseerPhysics.Factories.BodyFactory.CreateRectangle(physicsWorld, 0.3f, 0.20f, 0.0001f, tireBody.Position + new Vector2(0f, 0.3f), null);
            jumpSensor.BodyType = BodyType.Dynamic;
            jumpSensor.IsSensor = true;
            jumpSensor.IgnoreCollisionWith(tireBody);

            var jumpSensorJoint = JointFactory.CreateRevoluteJoint(physicsWorld, playerBody, jumpSensor, Vector2.Zero);

            // Input handling reaches the bodies and motor through these references.
            player_input_component.PlayerBody = playerBody;
            player_input_component.Tire = tireBody;
            player_input_component.WheelJoint = moveMotor;
            player_input_component.JumpSensor = jumpSensor;
            // The physics component is rebound to the new rectangle body, and its position and
            // rotation are reset to the spawn point.
            player.AddComponent(playerPhysics);
            playerPhysics.Position = startPosition;
            playerPhysics.Rotation = 0.0f;
            playerPhysics.PhysicsBody = playerBody;
            playerPhysics.BodyType = BodyType.Dynamic;
            playerPhysics.UserData = player;
            playerPhysics.PhysicsWorld = physicsWorld;
            playerPhysics.PhysicsBody.LinearDamping = (float)Globals.Player.LINEARDAMPING;

            // Any parsed sprite is replaced by the magField sprite from the sprite manager.
            SpriteComponent s_c = player.GetComponent<SpriteComponent>();
            if (s_c != null) player.RemoveComponent<SpriteComponent>();
            var sprite = new SpriteComponent(player);
            sprite.Sprite = _spriteManager.Load("magField");
            player.AddComponent(sprite);

            // 3D player model loaded from content, scaled by 0.2 and turned by a fixed rotation.
            player.AddComponent(new ModelComponent
            {
                Model = ContentManager.Load<Model>("Models\\player"),
                Scale = 0.2f,
                Rotation = new Vector3(-0.3429f, 2.095f, -0.0075f)
            });

            var com = player.GetComponent<AnimationComponent>();
            // Drives the skinned model. The AnimationComponent constructor takes its animation tag
            // from the player's group when set, otherwise from its tag.
            player.AddComponent<AnimationComponent>(new AnimationComponent(player, ContentManager, new SkinnedModelAnimationPlayer()));

            // Refresh after all component changes so systems re-evaluate which of them process the
            // player.
            player.Refresh();

            return player;
        }

        /// <summary>
        /// Gives a magnet a sprite and a body when it lacks them. If the entity has no sprite yet,
        /// one is chosen from the strengths. Both positive gives the circle sprite; attract only
        /// gives the blue three sprite; repel only gives the orange three sprite; neither gives
        /// magnetRepel at half scale.
        /// </summary>
        public Entity CreateMagnet(Entity entity)
        {
            var magnet = entity.GetComponent<MagnetComponent>();
            if (magnet == null) magnet = new MagnetComponent(entity);
            if (!entity.HasComponent<SpriteComponent>())
            {
                if (magnet.AttractMagnetStrength > 0.0f)
                {
                    if (magnet.RepelMagnetStrength > 0.0f)
                        entity.AddComponent<SpriteComponent>(new SpriteComponent
                            {
                                Sprite = _spriteManager["interactive_magnet_circle_blue"],
                                TintColor1 = Color.Red,
                                TintColor2 = Color.DodgerBlue,
                                Scale = 1f
                            });
                    else entity.AddComponent<SpriteComponent>(new SpriteComponent
                    {
                        Sprite = _spriteManager["interactive_magnet_three_blue"],
                        TintColor = Color.Gray,
                        Scale = 1f
                    });
                }
                else
                    if (magnet.RepelMagnetStrength > 0.0f) entity.AddComponent<SpriteComponent>(new SpriteComponent
                    {
                        Sprite = _spriteManager["interactive_magnet_three_orange"],
                        TintColor = Color.Gray,
                        Scale = 1f
                    });
                    else entity.AddComponent<SpriteComponent>(new SpriteComponent
                        {
                            Sprite = _spriteManager["magnetRepel"],
                            TintColor = Color.Gray,
                            Scale = 0.5f
                        });
            }
            var spriteCom = entity.GetComponent<SpriteComponent>();
            var physics = entity.GetComponent<PhysicsComponent>();
            {
                // A body is built only when the level supplied none. It uses the physics
                // component's stored position, rotation, body type and sensor flag.
                if (physics.PhysicsBody == null)
                {
                    var pw = _world.SystemManager.GetSystem<PhysicsSystem>().PhysicsWorld;
                    var body = BodyFactory.CreateBody(pw);
                    body.UserData = entity;
                    body.Position = physics.Position;
                    body.Rotation = physics.Rotation;
                    physics.PhysicsBody = body;
                    physics.PhysicsBody.BodyType = physics.BodyType;
                    // Dual magnets get a circle whose radius is 0.485 of the sprite's source
                    // width: 200 px wide gives a 97 px radius before conversion. Other magnets get
                    // a box the size of the whole source rectangle, since CreateRectangle takes
                    // half extents.
                    if (magnet.AttractMagnetStrength > 0.0f && magnet.RepelMagnetStrength > 0.0f)
                    {
                        Vector2 halfSize = new Vector2(ConvertUnits.ToSimUnits(spriteCom.Sprite.SourceRectangle.Width * 0.485), ConvertUnits.ToSimUnits(spriteCom.Sprite.SourceRectangle.Height * 0.485));
                        physics.PhysicsBody.CreateFixture(new CircleShape(halfSize.X, 1.0f));
                    }
                    else
                    {
                        Vector2 halfSize = new Vector2(ConvertUnits.ToSimUnits(spriteCom.Sprite.SourceRectangle.Width * 0.5), ConvertUnits.ToSimUnits(spriteCom.Sprite.SourceRectangle.Height * 0.5));
                        physics.PhysicsBody.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(halfSize.X, halfSize.Y), 1.0f));
                    }
                    body.IsSensor = physics.IsSensor;
                }
                // Dual magnets are tinted blue and orange here. This overrides the red and
                // DodgerBlue set when the sprite was created above, and any tints a parsed sprite
                // carried.
                if (magnet.AttractMagnetStrength > 0.0f && magnet.RepelMagnetStrength > 0.0f)
                {
                    SpriteComponent sc = entity.GetComponent<SpriteComponent>();
                    if (sc != null) { sc.TintColor1 = new Color(0.24f, 0.79f, 0.855f); sc.TintColor2 = new Color(0.9961f, 0.34f, 0.204f); }//blue, orange
                }
                entity.Refresh();

                // Only dynamic magnets move to Cat2; static and kinematic ones keep their
                // category.
                if (physics.BodyType == BodyType.Dynamic) physics.CollisionGroup = Category.Cat2;
                return entity;
            }
        }

        /// <summary>
        /// Turns the vertex list of a LineBatchComponent into a closed chain of edge fixtures on
        /// one new body. Without a line batch, or without a world in PhysicsSystem, the entity is
        /// returned untouched.
        /// </summary>
        public Entity CreateGround(Entity entity)
        {
            var lineBatch = entity.GetComponent<LineBatchComponent>();
            var pw = _world.SystemManager.GetSystem<PhysicsSystem>().PhysicsWorld;
            if (lineBatch != null && pw != null)
            {
                entity.RemoveComponent<LineBatchComponent>();
                Vertices vertices = lineBatch.Vertices;
                Body b = FarseerPhysics.Factories.BodyFactory.CreateBody(pw);
                b.Restitution = 0f;
                b.UserData = entity;
                // Each vertex is joined to the next, then a closing edge joins the last back to
                // the first. Four vertices give three edges plus one, forming a loop.
                for (int i = 0; i < vertices.Count - 1; i++)
                {
                    FixtureFactory.AttachEdge(vertices[i], vertices[i + 1], b, entity);
                }
                FixtureFactory.AttachEdge(vertices[0], vertices.Last(), b, entity);
                b.Friction = (float)Globals.Physics.GROUND_FRICTION;
                // A physics component is created if missing. Either way it is bound to the new
                // body and world and moved to Cat7.
                PhysicsComponent c = entity.GetComponent<PhysicsComponent>();
                if (c == null)
                {
                    c = new PhysicsComponent { PhysicsShape = null };
                    entity.AddComponent<PhysicsComponent>(c);
                }
                c.PhysicsBody = b;
                c.PhysicsWorld = pw;
                c.CollisionGroup = Category.Cat7;

                // The line batch removed above is added back as a new white component holding the
                // same vertices.
                entity.AddComponent<LineBatchComponent>(new LineBatchComponent
                {
                    Vertices = vertices,
                    Color = Color.White
                });
                entity.Refresh();
            }

            return entity;
        }

        /// <summary>
        /// Replaces the parsed particle component with one obtained from ParticleUpdateSystem for
        /// the type its Name parses to. Enabled, SpriteAttached and AttachToBody are carried over.
        /// A sprite is removed when the parsed particle is not sprite-attached.
        /// </summary>
        public Entity CreateParticle(Entity entity)
        {
            ParticleComponent pc = entity.GetComponent<ParticleComponent>();
            var physics = entity.GetComponent<PhysicsComponent>();
            var sprite = entity.GetComponent<SpriteComponent>();
            if (sprite != null && pc != null && !pc.SpriteAttached)
            {
                entity.RemoveComponent<SpriteComponent>();
            }
            if (pc != null)
            {
                // Name is read before the component is removed, because the replacement lookup
                // needs it.
                string Name = pc.Name;

                entity.RemoveComponent<ParticleComponent>();
                ParticleComponent particle = _world.SystemManager.GetSystem<ParticleUpdateSystem>().GetParticleComponent(EnumTools.Parse<PARTICLETYPE>(Name));
                particle.Enabled = pc.Enabled;
                particle.SpriteAttached = pc.SpriteAttached;
                particle.AttachToBody = pc.AttachToBody;
                entity.AddComponent(particle);
            }
            entity.Refresh();

            return entity;
        }
    }
}
