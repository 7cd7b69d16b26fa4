/*
 * Drives particle effects for entities that have both a particle and a physics component. Effects
 * are loaded once per particle type and cached by name, and each entity's component wraps the
 * shared effect in its own proxy. Each frame, Begin updates all cached effects, ProcessEntities
 * gathers the distinct effects used by enabled entities, and End triggers each gathered effect
 * once.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Artemis;


using ProjectMercury.Renderers;
using AttractionLibrary.Components;
using ProjectMercury.Proxies;
using ProjectMercury;
using ProjectMercury.Emitters;

namespace AttractionLibrary.Systems
{
    public class ParticleUpdateSystem : EntitySystem
    {
        private Vector2 currentPosition = Vector2.Zero;
        private Vector3 worldTrans = Vector3.Zero;

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
        }
        private SpriteBatch _spriteBatch;
        private Camera2D _camera;
        private ContentManager _contentManager;
        public Camera2D Camera
        {
            get { return _camera; }
        }

        public ContentManager ContentManager
        {
            get { return _contentManager; }
            set { _contentManager = value; }
        }


        private string pathToParticleEffects = "ParticleEffects\\";
        public Dictionary<string, ParticleEffect> _particleEffects;




        AbstractRenderer _particleRenderer;
        List<ParticleEffect> _liveEffects = new List<ParticleEffect>(256);


        public ParticleUpdateSystem(SpriteBatch spriteBatch, ContentManager cm, Camera2D cam)
            : base(typeof(ParticleComponent), typeof(PhysicsComponent))
        {
            _contentManager = cm;
            _spriteBatch = spriteBatch;
            _camera = cam;

            _particleEffects = new Dictionary<string, ParticleEffect>();
        }

        public override void Initialize()
        {
             base.Initialize();
        }

        public static string GetLiteral<T>(object value)
        {
            return Enum.GetName(typeof(T), value);
        }

        /// <summary>
        /// Loads the effect the first time a type is requested. The enum name serves as both the
        /// cache key and the asset name under ParticleEffects, and each emitter is initialised and
        /// then given its texture from Textures\Particles. Later calls reuse the cached effect.
        /// </summary>
        public ParticleComponent GetParticleComponent(PARTICLETYPE effect)
        {
            string keyName = GetLiteral<PARTICLETYPE>(effect);

            if (!_particleEffects.ContainsKey(keyName))
            {
                ParticleEffect particleEffect = _contentManager.Load<ParticleEffect>(pathToParticleEffects + effect);

                particleEffect.Name = keyName;

                _particleEffects.Add(keyName, particleEffect);

                for (int i = 0; i < particleEffect.Emitters.Count; i++)
                {
                    particleEffect.Emitters[i].Initialise();
                }
                for (int i = 0; i < particleEffect.Emitters.Count; i++)
                {
                    particleEffect.Emitters[i].ParticleTexture = _contentManager.Load<Texture2D>("Textures\\Particles\\"+particleEffect.Emitters[i].ParticleTextureAssetPath);
                }
                
            }


            // Every call returns a new enabled component with its own proxy around the shared
            // effect.
            return new ParticleComponent(new ParticleEffectProxy(_particleEffects[keyName])) { Enabled = true };
        }

        /// <summary>
        /// With source alpha factor Zero and destination factor One, drawing keeps the
        /// destination's alpha; colour blending stays at the BlendState defaults.
        /// </summary>
        public static BlendState MyBlendState = new BlendState() { AlphaSourceBlend = Blend.Zero, AlphaDestinationBlend = Blend.One};

        /// <summary>
        /// Unregisters the removed entity's proxy from the shared effect; entities missing the
        /// component or its effect are skipped.
        /// </summary>
        public override void OnRemoved(Entity e)
        {
            base.OnRemoved(e);

            var pc = e.GetComponent<ParticleComponent>();

            if(pc != null && pc.Effect != null && pc.Effect.Effect != null)
            {
                pc.Effect.Effect.UnRegister(pc.Effect);
            }
        }

        /// <summary>
        /// Updates every cached effect by the world's frame time, whether or not any entity uses
        /// it, and only when a camera was given.
        /// </summary>
        protected override void Begin()
        {
            if(_camera != null)
            {
                foreach (KeyValuePair<string, ParticleEffect> kv in _particleEffects)
                {
                    kv.Value.Update(world.DeltaSeconds);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list each frame. Contains keeps an effect shared by several entities to one
        /// entry, so that effect is triggered only once.
        /// </summary>
        protected override void ProcessEntities(Dictionary<int, Entity> entities)
        {
            Counters.StartFrame();

            _liveEffects.Clear();

            foreach (Entity entity in entities.Values)
            {
                ParticleComponent particle = entity.GetComponent<ParticleComponent>();

                if (entity.Enabled && particle != null && particle.Enabled && particle.Effect != null)
                {
                    if (!_liveEffects.Contains(particle.Effect.Effect))
                    {
                        _liveEffects.Add(particle.Effect.Effect);
                    }
                }
            }
        }

        /// <summary>
        /// Triggers each collected effect once at the origin; no per-entity position is passed
        /// here.
        /// </summary>
        protected override void End()
        {
            Vector3 pos = Vector3.Zero;

            foreach(ParticleEffect effect in _liveEffects)
            {
                effect.Trigger(ref pos);
            }
        }
    }
}
