/*
 * Draws the particle effect of each entity that has both a particle and a physics component, but
 * only while a camera is set. ProcessEntities reads the camera's model matrices once per pass. It
 * then turns each body position into display units and culls it against the Fill layer frustum.
 * Each visible effect is rendered through the externally assigned ParticleRenderer with a world
 * matrix built from the body's rotation and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AttractionLibrary.Components;
using ProjectMercury.Renderers;
using Artemis;

namespace AttractionLibrary.Systems
{
    public class ParticleDrawSystem : EntitySystem
    {
        /// <summary>
        /// Overwritten for each visible entity just before rendering, so the value read through
        /// WorldMatrix is the last entity's transform.
        /// </summary>
        private Matrix _world = Matrix.Identity;
        Vector2 currentPosition = Vector2.Zero;
        private SpriteBatch _spriteBatch;
        private Matrix _projection;
        private Matrix _view;
        private Vector3 _camPos;
        private Camera2D _camera;
        private ContentManager _contentManager;
        private AbstractRenderer _particleRenderer;
        Vector3 worldTrans = Vector3.Zero;
        /// <summary>
        /// Scratch values reused for every entity; only X and Y are ever written, so Z stays zero.
        /// </summary>
        Vector3 physicsPos = Vector3.Zero;
        Point cp = new Point();
        public static BlendState MyBlendState = new BlendState
        {
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        public Matrix WorldMatrix
        {
            get { return _world; }
            set { _world = value; }
        }

        public Camera2D Camera
        {
            get { return _camera; }
        }

        public ContentManager ContentManager
        {
            get { return _contentManager; }
            set { _contentManager = value; }
        }

        public AbstractRenderer ParticleRenderer
        {
            get { return _particleRenderer; }
            set { _particleRenderer = value; }
        }

        /// <summary>
        /// The base aspect limits processing to entities with both components. The particle
        /// renderer is not set here and must be assigned through ParticleRenderer before the first
        /// pass.
        /// </summary>
        public ParticleDrawSystem(SpriteBatch spriteBatch, ContentManager cm, Camera2D cam)
            : base(typeof(ParticleComponent), typeof(PhysicsComponent))
        {
            _contentManager = cm;
            _spriteBatch = spriteBatch;
            _camera = cam;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Returns the name of the enum member of T with this value, or null when no member has it.
        /// </summary>
        public static string GetLiteral<T>(object value)
        {
            return Enum.GetName(typeof(T), value);
        }

        protected override void Begin()
        {

        }

        protected override void ProcessEntities(Dictionary<int, Entity> entities)
        {
            if (_camera != null)
            {
                _projection = _camera.ModelProjection;
                _view = _camera.ModelView;
                // The camera position handed to the renderer is always the origin.
                _camPos = Vector3.Zero;
                Rectangle vp = _camera.GetLayerFrustum(DISPLAYLAYER.Fill);
                // Grows the rectangle by 100 pixels on every side: a frustum of (0,0,800,600)
                // becomes (-100,-100,1000,800), so effects just off screen still draw.
                vp.Inflate(100, 100);
                ((SpriteBatchRenderer)_particleRenderer).Transformation = _camera.GetBatchViewMatrix(DISPLAYLAYER.Fill.GetParallax());
                foreach (Entity entity in entities.Values)
                {
                    PhysicsComponent pc = entity.GetComponent<PhysicsComponent>();
                    physicsPos.X = pc.Position.X;
                    physicsPos.Y = pc.Position.Y;
                    Vector3 pos = ConvertUnits.ToDisplayUnits(physicsPos);
                    // The cast truncates toward zero, so a position of -0.6 counts as 0 for the
                    // containment test.
                    cp.X = (int)pos.X;
                    cp.Y = (int)pos.Y;
                    if (vp.Contains(cp))
                    {
                        ParticleComponent component = entity.GetComponent<ParticleComponent>();
                        if (component != null && component.Effect != null)
                        {
                            // Rotation comes before translation, so the effect turns about its own
                            // origin and is then moved to the body's position.
                            _world = Matrix.CreateRotationZ(pc.Rotation) * Matrix.CreateTranslation(pos);
                            _particleRenderer.RenderEffect(component.Effect.Effect, ref _world, ref _view, ref _projection, ref _camPos);
                        }
                    }
                }
            }
        }

        protected override void End()
        {
        }
    }
}
