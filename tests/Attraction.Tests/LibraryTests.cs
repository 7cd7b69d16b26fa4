/*
 * Unit tests of the game library that run without a Game1. They build entity worlds by hand,
 * register only the systems a test needs, and drive them with Update calls given a delta of 16.
 * Helpers make 64-pixel tiles, tile-array entities, kinematic boxes and a world holding the
 * physics, move-loop and trigger-timer systems, and run updates a world until a condition holds or
 * fails the test. Several tests set static globals or the working directory, which works only
 * because the assembly disables test parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Artemis;
using AttractionLibrary;
using AttractionLibrary.Animation;
using AttractionLibrary.Components;
using AttractionLibrary.Editor;
using AttractionLibrary.Level;
using AttractionLibrary.Systems;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Attraction.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// A tile centred at (x, y) in world units, with a textureless sprite whose source is 64 by
        /// 64 pixels. The quad-tree test below works in pixels at 64 to a unit.
        /// </summary>
        private static Tile tile(float x, float y, string name)
        {
            return new Tile { Position = new Vector2(x, y), Sprite = new Sprite((Texture2D)null) { Name = name, SourceRectangle = new Rectangle(0, 0, 64, 64) } };
        }

        /// <summary>
        /// Refresh after AddComponent is what hands the entity to the world's systems with its tile
        /// array in place.
        /// </summary>
        private static Entity tileArray(EntityWorld world, DISPLAYLAYER layer, params Tile[] tiles)
        {
            Entity entity = world.CreateEntity();
            TileArrayComponent array = new TileArrayComponent(entity) { Layer = layer };
            foreach (Tile t in tiles) array.Add(t);
            entity.AddComponent(array);
            entity.Refresh();
            return entity;
        }

        [Fact]
        public void GroundFinderOutlinesTheFillTilesWithoutTheirSharedEdges()
        {
            EntityWorld world = new EntityWorld();
            // The two fill tiles at x 0.5 and 1.5 touch along x 1. The near-background tile at x
            // 5.5 sits on a layer the ground finder must ignore.
            tileArray(world, DISPLAYLAYER.Fill, tile(0.5f, 0.5f, "AngleTile:und1"), tile(1.5f, 0.5f, "AngleTile:und1"));
            tileArray(world, DISPLAYLAYER.NearBackground, tile(5.5f, 0.5f, "AngleTile:und1"));
            // A synchronous update with no time passing applies the new entities before FindGround
            // reads the world.
            world.Update(0, ExecutionType.UpdateSynchronous);

            Vertices[] ground = new MagicGroundFinder().FindGround(world);

            Vertices outline = Assert.Single(ground);
            Vector2[] corners = { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(0, 1) };
            // A single outline of four corners spans both tiles, so the shared edge at x 1 is
            // dropped. The corners are sorted because the outline's first vertex and winding are
            // not fixed.
            Assert.Equal(corners.OrderBy(v => v.X).ThenBy(v => v.Y), outline.OrderBy(v => v.X).ThenBy(v => v.Y));
        }

        [Fact]
        public void EntitySerializerWritesLevelXmlThatReadsBackTheSameEntity()
        {
            EntityWorld world = new EntityWorld();
            Entity door = world.CreateEntity();
            door.Tag = "door";
            door.Group = "doors";
            door.AddComponent(new PhysicsComponent(door)
            {
                Position = new Vector2(3, 4), Rotation = 0.5f, IsSensor = true, Friction = 0.25f, BodyType = BodyType.Kinematic,
                PhysicsShape = new PolygonShape(PolygonTools.CreateRectangle(1, 0.5f), 1f)
            });
            MovementComponent movement = new MovementComponent { Velocity = 2, IsLooping = true, IsRelative = true, RotationVelocity = 0.25f, Easing = MovementComponent.EasingMethod.Cubic };
            movement.Nodes.Add(Vector2.Zero);
            movement.Nodes.Add(new Vector2(4, 0));
            door.AddComponent(movement);
            TriggerColliderComponent trigger = new TriggerColliderComponent { CollidableTag = "player", ActivateOnEnter = true, IsRecurring = true };
            trigger.Actions.Add(new TriggerAction { Action = TRIGGERACTION.MoveEntity, TargetTag = "door", TargetPosition = new Vector2(7, 4), TargetVelocityX = 2, TargetGraphic = "", PopUpText = "", PopUpGraphic = "" });
            // The trigger is activated before it is saved, so the comparison below covers an
            // active trigger.
            trigger.Activate();
            door.AddComponent(trigger);
            door.AddComponent(new MagnetComponent { AttractMagnetStrength = 30, RepelMagnetStrength = 10 });
            // The particle component is given non-default Enabled and AttachToBody values so that
            // both must survive the round trip.
            door.AddComponent(new ParticleComponent("sparks", true) { Enabled = false, AttachToBody = true });
            door.Refresh();

            // Serialize adds an "entity" child to the "level" element, and Deserialize reads it
            // into a fresh world with no content manager.
            XElement level = new EntitySerializer().Serialize(new XElement("level"), door, world);
            Entity copy = new EntitySerializer().Deserialize(level.Element("entity"), null, new EntityWorld());

            Assert.Equal("door", copy.Tag);
            Assert.Equal("doors", copy.Group);
            Assert.True(copy.GetComponent<PhysicsComponent>() == door.GetComponent<PhysicsComponent>());
            Assert.Equal(new Vector2(3, 4), copy.GetComponent<PhysicsComponent>().Position);
            Assert.True(copy.GetComponent<MovementComponent>() == movement);
            Assert.True(copy.GetComponent<TriggerColliderComponent>() == trigger);
            Assert.True(copy.GetComponent<ParticleComponent>() == door.GetComponent<ParticleComponent>());
            Assert.Equal(30f, copy.GetComponent<MagnetComponent>().AttractMagnetStrength);
            Assert.Equal(10f, copy.GetComponent<MagnetComponent>().RepelMagnetStrength);

            Entity ball = world.CreateEntity();
            ball.AddComponent(new PhysicsComponent(ball) { PhysicsShape = new CircleShape(0.5f, 1f) });
            ball.AddComponent(new TriggerMagSensorComponent { FullCharge = 3000 });
            ball.Refresh();
            level = new EntitySerializer().Serialize(new XElement("level"), ball, world);
            Entity ballCopy = new EntitySerializer().Deserialize(level.Element("entity"), null, new EntityWorld());
            // CompareTo returning true means the read-back circle matches a new circle of radius
            // 0.5 and density 1.
            Assert.True(new CircleShape(0.5f, 1f).CompareTo(ballCopy.GetComponent<PhysicsComponent>().PhysicsShape));
            Assert.Equal(3000, ballCopy.GetComponent<TriggerMagSensorComponent>().FullCharge);

            TriggerTimerComponent timer = new TriggerTimerComponent();
            timer.Actions.Add(new TriggerAction { Action = TRIGGERACTION.ChargeMagnet, AttractMagnetStrength = -2, RepelMagnetStrength = -2, ZoomFactor = -2 });
            TriggerAction negative = ((TriggerComponent)ComponentSerializer.Deserialize(ComponentSerializer.Serialize(new XElement("entity"), timer).Elements().First(), null)).Actions[0];
            // Negative strengths and zoom factors such as -2 must come back as written rather than
            // being dropped or clamped.
            Assert.Equal(new[] { -2f, -2f, -2f }, new[] { negative.AttractMagnetStrength, negative.RepelMagnetStrength, negative.ZoomFactor });

            // A movement without velocity keeps its nodes; a malformed value is refused, not dropped.
            XElement still = new XElement("MovementComponent", new XElement("node", new XAttribute("X", 1), new XAttribute("Y", 2)));
            Assert.Equal(new[] { new Vector2(1, 2) }, ((MovementComponent)ComponentSerializer.Deserialize(still, null)).Nodes);
            Assert.Throws<FormatException>(() => ComponentSerializer.Deserialize(new XElement("MovementComponent", new XAttribute("velocity", "fast")), null));
        }

        [Fact]
        public void MovementAdvancesThroughItsNodesAndTurnsBackOnlyWhenLooping()
        {
            foreach (bool looping in new[] { true, false })
            {
                // The nodes lie at x 0, 1 and 2, and next records the x of the target after each
                // of four Advance calls.
                MovementComponent movement = new MovementComponent { IsLooping = looping, Velocity = 1 };
                movement.Nodes.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0) });
                List<float> next = new List<float>();
                for (int i = 0; i < 4; i++)
                {
                    movement.Advance();
                    next.Add(movement.NextNode.X);
                }
                // Looping turns back at the last node, giving 1, 2, 1, 0, with a step of 1.
                // Without looping the target stays at 2 and the step ends at 0.
                Assert.Equal(looping ? new[] { 1f, 2f, 1f, 0f } : new[] { 1f, 2f, 2f, 2f }, next);
                Assert.Equal(looping ? 1f : 0f, movement.StepSize);

                // Clear forgets the position and direction left by the loop above. With new nodes
                // at 5 and 6, the first Advance targets 6, even though the looping run was last
                // heading backward.
                movement.Clear();
                movement.Nodes.AddRange(new[] { new Vector2(5, 0), new Vector2(6, 0) });
                movement.Advance();
                Assert.Equal(6f, movement.NextNode.X);
            }
        }

        /// <summary>
        /// Zero gravity leaves only the systems' own moves to change bodies, and every system runs
        /// on the UPDATE pass.
        /// </summary>
        private static EntityWorld systemsWorld()
        {
            EntityWorld world = new EntityWorld();
            world.SystemManager.SetSystem(new PhysicsSystem(Vector2.Zero), ExecutionType.UPDATE, 0);
            world.SystemManager.SetSystem(new MoveLoopSystem(), ExecutionType.UPDATE, 0);
            world.SystemManager.SetSystem(new TriggerTimerSystem(), ExecutionType.UPDATE, 0);
            world.InitializeAll(false);
            world.Delta = 16;
            return world;
        }

        private static Entity box(EntityWorld world, string tag, Vector2 position)
        {
            Entity entity = world.CreateEntity();
            entity.Tag = tag;
            // A 1 by 1 kinematic box, since the rectangle takes half-widths of 0.5. A kinematic
            // body is moved only by velocities that code sets.
            entity.AddComponent(new PhysicsComponent(entity) { Position = position, BodyType = BodyType.Kinematic, PhysicsShape = new PolygonShape(PolygonTools.CreateRectangle(0.5f, 0.5f), 1f) });
            entity.Refresh();
            // The zero-delta update lets the systems take in the new entity without advancing
            // time.
            world.Update(0, ExecutionType.UPDATE);
            return entity;
        }

        private static void run(EntityWorld world, Func<bool> until, int frames = 1000)
        {
            for (int i = 0; i < frames && !until(); i++)
            {
                // Each step is one update with a delta of 16, and run stops as soon as until
                // holds. After 1000 steps the assertion fails the test.
                world.Update(16, ExecutionType.UPDATE);
            }
            Assert.True(until());
        }

        [Fact]
        public void MoveLoopSystemMovesABodyToItsNextNodeAndBack()
        {
            EntityWorld world = systemsWorld();
            Entity platform = box(world, "platform", Vector2.Zero);
            MovementComponent movement = new MovementComponent { Velocity = 4, IsLooping = true };
            movement.Nodes.AddRange(new[] { Vector2.Zero, new Vector2(3, 0) });
            platform.AddComponent(movement);
            platform.Refresh();
            PhysicsComponent physics = platform.GetComponent<PhysicsComponent>();

            // The looping body must reach the node at x 3 and then return to x 0, each within 1000
            // updates.
            run(world, () => physics.Position.X >= 3f);
            run(world, () => physics.Position.X <= 0f);
        }

        [Fact]
        public void TriggerComponentIsTriggeredOnlyWhileActive()
        {
            TriggerTimerComponent trigger = new TriggerTimerComponent();
            // A trigger fired before Activate records nothing. Only an active trigger reports
            // WasTriggered, and Deactivate ends its active state.
            trigger.Trigger();
            Assert.False(trigger.IsActive() || trigger.WasTriggered());
            trigger.Activate();
            Assert.True(trigger.IsActive() && !trigger.WasTriggered());
            trigger.Trigger();
            Assert.True(trigger.WasTriggered());
            trigger.Deactivate();
            Assert.False(trigger.IsActive());
        }

        [Fact]
        public void TriggerActionsKillThePlayerOnceAndMoveAnEntity()
        {
            EntityWorld world = systemsWorld();
            Entity player = box(world, "player", Vector2.Zero);
            // The trigger actions reach the player, the save and the audio manager through
            // globals, so each is set before the actions run.
            Globals.Entities.PLAYER = player;
            Globals.Player.TIRE_PHYSICS_BODY = player.GetComponent<PhysicsComponent>().PhysicsBody;
            Globals.Levels.SAVE_GAME_DATA = new SaveGame();
            GameRunner.RestartAudio();
            AudioManager audio = new AudioManager(null, new ContentManager(new GameServiceContainer(), "Content/Audio"));
            audio.LoadAllSounds();
            Globals.Misc.AUDIO_MANAGER = audio;
            int levelDeaths = Globals.Levels.CURRENT_LEVEL_DEATH_COUNT;

            Entity laser = world.CreateEntity();
            // The laser's prefab base is "laser_beam", and with this source the kill must choose
            // the Dissolve death effect.
            laser.AddComponent(new PrefabComponent { Base = "laser_beam" });
            TriggerColliderComponent kill = new TriggerColliderComponent();
            kill.Actions.Add(new TriggerAction { Action = TRIGGERACTION.KillPlayer });
            try
            {
                TriggerSystem.ExecuteTriggerActions(kill, laser, world);
                // Killing twice counts one death in the save and in the level count, so a kill
                // while KILLED is already set adds nothing.
                TriggerSystem.ExecuteTriggerActions(kill, laser, world);
                Assert.True(Globals.Player.KILLED);
                Assert.Equal(1, Globals.Levels.SAVE_GAME_DATA.Value.DeathCount);
                Assert.Equal(levelDeaths + 1, (int)Globals.Levels.CURRENT_LEVEL_DEATH_COUNT);
                Assert.Equal(DEATH_EFFECT.Dissolve, Globals.Player.DEATH_EFFECT.Value);
            }
            finally
            {
                // KILLED is a static global that outlives the test, so it is cleared even when an
                // assertion fails.
                Globals.Player.KILLED = false;
            }

            Entity crate = box(world, "crate", Vector2.Zero);
            TriggerColliderComponent move = new TriggerColliderComponent();
            move.Actions.Add(new TriggerAction { Action = TRIGGERACTION.MoveEntity, TargetTag = "crate", TargetPosition = new Vector2(4, 0), TargetVelocityX = 3 });
            TriggerSystem.ExecuteTriggerActions(move, laser, world);
            // MoveEntity gives the crate a MovementComponent, which is removed once the crate
            // arrives. Waiting for the removal then finds the crate exactly at (4, 0).
            run(world, () => !crate.HasComponent<MovementComponent>());
            Assert.Equal(new Vector2(4, 0), crate.GetComponent<PhysicsComponent>().Position);

            Body body = player.GetComponent<PhysicsComponent>().PhysicsBody;
            // A kinematic body ignores impulses, so the player body is made dynamic for the push.
            body.BodyType = BodyType.Dynamic;
            TriggerColliderComponent push = new TriggerColliderComponent();
            push.Actions.Add(new TriggerAction { Action = TRIGGERACTION.AcceleratePlayer, AccelerationDirection = new Vector2(0, -3) });
            TriggerSystem.ExecuteTriggerActions(push, laser, world);
            Vector2 pushed = body.LinearVelocity;
            body.LinearVelocity = Vector2.Zero;
            body.ApplyLinearImpulse(new Vector2(0, -1));
            // For this body, an AcceleratePlayer direction of (0, -3) leaves the same velocity as
            // an impulse of (0, -1) applied from rest.
            Assert.Equal(body.LinearVelocity, pushed);
        }

        [Fact]
        public void ChargedMagnetSensorMakesAMagnetUntilItsTimerDischargesIt()
        {
            EntityWorld world = systemsWorld();
            Entity coil = box(world, "coil", Vector2.Zero);
            TriggerMagSensorComponent sensor = new TriggerMagSensorComponent { FullCharge = 100 };
            TriggerAction charge = new TriggerAction { Action = TRIGGERACTION.ChargeMagnet, TargetTag = "coil", AttractMagnetStrength = 20, RepelMagnetStrength = 5 };
            sensor.Actions.Add(charge);
            coil.AddComponent(sensor);

            // Charging adds a magnet with the action's strengths and an active timer set to the
            // sensor's FullCharge of 100. It also turns the action itself into DischargeMagnet, so
            // the next run of it undoes the charge.
            TriggerSystem.ExecuteTriggerActions(sensor, coil, world);
            Assert.Equal(20f, coil.GetComponent<MagnetComponent>().AttractMagnetStrength);
            Assert.Equal(5f, coil.GetComponent<MagnetComponent>().RepelMagnetStrength);
            TriggerTimerComponent timer = coil.GetComponent<TriggerTimerComponent>();
            Assert.True(timer.IsActive());
            Assert.Equal(100, timer.InitialMilliseconds);
            Assert.Equal(TRIGGERACTION.DischargeMagnet, charge.Action);

            sensor.Deactivate();
            // Once the sensor is deactivated, the timer runs out and removes the magnet. That
            // leaves the sensor active, the timer stopped and the action back at ChargeMagnet,
            // ready to charge again.
            run(world, () => !coil.HasComponent<MagnetComponent>());
            Assert.True(sensor.IsActive());
            Assert.False(timer.IsActive());
            Assert.Equal(TRIGGERACTION.ChargeMagnet, charge.Action);
        }

        [Fact]
        public void EveryTriggerActionCanBeWrittenInLevelData()
        {
            // The element holds one action element for each name in TRIGGERACTION, so reading it
            // back in enum order shows that every name parses into its value.
            XElement element = new XElement("TriggerTimerComponent", new XAttribute("time", 10),
                Enum.GetNames(typeof(TRIGGERACTION)).Select(name => new XElement("action", new XAttribute("action", name))));
            TriggerComponent trigger = (TriggerComponent)ComponentSerializer.Deserialize(element, null);
            Assert.Equal(Enum.GetValues(typeof(TRIGGERACTION)).Cast<TRIGGERACTION>(), trigger.Actions.Select(action => action.Action));
        }

        [Fact]
        public void AnimationPlayerRepeatsItsWindowOrStopsAtTheEnd()
        {
            // The content manager's root is Content, relative to the working directory, and the
            // animation tag chooses which clips AnimationIndex can name.
            SkinnedModelAnimationPlayer player = new SkinnedModelAnimationPlayer { ContentManager = new ContentManager(new GameServiceContainer(), "Content") };
            player.AnimationTag = "player";

            player.AnimationIndex = "player_run";
            player.Repeat = true;
            player.CurrentAnimation.Begin_Repeat = TimeSpan.FromSeconds(0.4);
            player.CurrentAnimation.End_Repeat = TimeSpan.FromSeconds(1);
            player.Start();
            player.Update(TimeSpan.FromSeconds(0.9));
            Assert.Equal(TimeSpan.FromSeconds(0.9), player.Elapsed);
            player.Update(TimeSpan.FromSeconds(0.2));
            // At 0.9 s the player is inside the repeat window of 0.4 to 1 s. Adding 0.2 s reaches
            // 1.1 s, past End_Repeat, so Elapsed goes back to exactly Begin_Repeat at 0.4 s, with
            // the overshoot dropped.
            Assert.Equal(TimeSpan.FromSeconds(0.4), player.Elapsed);
            Assert.True(player.IsRunning);

            player.AnimationIndex = "player_idle";
            player.Repeat = false;
            player.Start();
            player.Update(player.Duration + TimeSpan.FromSeconds(0.1));
            // Without Repeat, running 0.1 s past the clip's duration stops the player.
            Assert.False(player.IsRunning);

            // The animation system's first frame adds no time since the start of the calendar.
            player.Start();
            EntityWorld world = new EntityWorld();
            world.SystemManager.SetSystem(new AnimationSystem(), ExecutionType.UPDATE, 0);
            world.InitializeAll(false);
            Entity model = world.CreateEntity();
            model.AddComponent(new AnimationComponent(model, player.ContentManager, player));
            model.Refresh();
            // A 16 update must leave the restarted player running.
            world.Update(16, ExecutionType.UPDATE);
            Assert.True(player.IsRunning);

            // An empty sprite animation file loads no animation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "Content", "Animations"));
            // The sprite animation file is found relative to the working directory, so the test
            // switches to a temporary folder holding only an empty file. Setting the tag there
            // must not throw.
            File.WriteAllText(Path.Combine(folder, "Content", "Animations", "blink_shut.txt"), "");
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                new SpriteAnimationPlayer().AnimationTag = "blink";
            }
            finally
            {
                // The working directory is restored and the folder deleted even when setting the
                // tag fails, so later tests still resolve Content/.
                Directory.SetCurrentDirectory(current);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void QuadTreeFindsTheTilesInAnAreaWhereverTheyAre()
        {
            // The tree spans -512 to 1536 pixels on each axis. The tile at 100.5 units, 6432
            // pixels, lies outside it, and must still be stored and found.
            QuadTree<Tile> tree = new QuadTree<Tile>(-512, -512, 2048, 2048);
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 10; y++)
                    tree.Add(tile(x + 0.5f, y + 0.5f, "box"));
            Tile far = tile(100.5f, 100.5f, "box");
            tree.Add(far);

            List<Tile> found = new List<Tile>();
            // The query covers 129 to 319 pixels, which is the tiles centred at 2.5, 3.5 and 4.5
            // on each axis, giving 9 tiles. The one-pixel inset keeps out the tiles whose edges
            // touch 128 and 320.
            tree.GetObjects(new Rectangle(2 * 64 + 1, 2 * 64 + 1, 3 * 64 - 2, 3 * 64 - 2), ref found);
            Assert.Equal(9, found.Count);
            Assert.All(found, t => Assert.InRange(t.Position.X, 2f, 5f));
            // That is 100 grid tiles plus the far one.
            Assert.Equal(101, tree.GetAllObjects().Count);

            found.Clear();
            tree.GetObjects(far.Rect, ref found);
            Assert.Equal(new[] { far }, found);
            // Remove returns true for a stored tile, and a query over its own rectangle then finds
            // nothing.
            Assert.True(tree.Remove(far));
            found.Clear();
            tree.GetObjects(far.Rect, ref found);
            Assert.Empty(found);

            tree.Clear();
            Assert.Empty(tree.GetAllObjects());
        }

        [Fact]
        public void AudioManagerPlaysTheNextSongWhenOneEnds()
        {
            GameRunner.RestartAudio();
            AudioManager audio = new AudioManager(null, new ContentManager(new GameServiceContainer(), "Content/Audio"));
            audio.LoadAllSongs();
            audio.playlist = new List<string> { "Golden-Age", "Lost-Generation" };
            audio.PlaylistPlaying = true;
            // Update starts the first song of the playlist, and the private _song field holds its
            // sound instance.
            audio.Update(new GameTime());
            Assert.Equal(0, audio.CurrentSongIdx);
            SoundEffectInstance first = (SoundEffectInstance)typeof(AudioManager).GetField("_song", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);

            DateTime end = DateTime.Now.AddSeconds(8);
            // Every Update gets a zero GameTime, so only the playback itself can move the index
            // on. The loop therefore polls in wall-clock time, every 100 ms for up to 8 s.
            while (audio.CurrentSongIdx == 0 && DateTime.Now < end)
            {
                Thread.Sleep(100);
                audio.Update(new GameTime());
            }
            Assert.Equal(1, audio.CurrentSongIdx);
            // Moving to the next song disposes the finished song's instance, and StopSong ends the
            // playlist.
            Assert.True(first.IsDisposed);
            audio.StopSong();
            Assert.False(audio.PlaylistPlaying);
        }
    }
}
