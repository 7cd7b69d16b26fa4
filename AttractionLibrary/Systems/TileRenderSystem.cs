/*
 * Renders the game scene once per frame as a stack of eight display layers, each drawn with its
 * own parallax view matrix. ProcessEntities updates timing and the camera, then draws the level
 * background and walks the layers. The ModelLayer pass draws models, particles and in-view
 * sprites, and holds back magnet and switch prefabs. The Fill pass uses the stencil buffer to tile
 * a mask texture where fill tiles are absent, then draws the held-back sprites. Every other layer
 * draws its tile array. OnChange keeps a layer-to-tile-array map, and all lifecycle callbacks are
 * forwarded to an embedded ModelRenderSystem. Initialize must run before the first frame.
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
using FarseerPhysics.Dynamics;
using Math = System.Math;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace AttractionLibrary.Systems
{
    public class TileRenderSystem : EntitySystem
    {
        private AbstractRenderer _particleRenderer;
        private SpriteBatch _spriteBatch;
        private Texture2D _maskTex;
        private AlphaTestEffect _alphaEffect;
        private Matrix _projection;
        private Camera2D _camera;
        private Rectangle _bounds;
        /// <summary>
        /// Keyed by the integer value of a tile array's layer; a later entity for the same layer
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<int, Entity> _tileArrays;
        /// <summary>
        /// Receives every lifecycle callback this system gets and is drawn during the ModelLayer
        /// pass.
        /// </summary>
        private ModelRenderSystem modelRender = new ModelRenderSystem();
        
        /// <summary>
        /// Cleared at the start of each frame and filled during the ModelLayer pass.
        /// </summary>
        private List<Entity> fgEntities = new List<Entity>(512);

        //super lame graphics effect state loading.
        public static DepthStencilState AlwaysStencilState = new DepthStencilState()
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 0,
            DepthBufferEnable = false,
        };
        /// <summary>
        /// Used in the color pass. The stencil is cleared to 1 and the mask pass replaces it with 0
        /// wherever it draws, so this state lets mask tiles appear only where no fill tile pixel
        /// was written.
        /// </summary>
        public static DepthStencilState EqualStencilState = new DepthStencilState()
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 1,
            DepthBufferEnable = false,
        };
        public static BlendState MyBlendState = new BlendState
        {
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        #region Properties
        public SpriteBatch SpriteBatch
        {
            get { return _spriteBatch; }
            set { _spriteBatch = value; }
        }

        public Texture2D MaskTexture
        {
            get { return _maskTex; }
            set { _maskTex = value; }
        }

        public Camera2D Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Game time is measured from wall-clock DateTime rather than taken from the framework's
        /// GameTime.
        /// </summary>
        private TimeSpan totalGameTime = TimeSpan.Zero;
        private TimeSpan elapsedGameTime = new TimeSpan(0, 0, 0, 0, (int)Globals.Misc.FRAME_INTERVAL);
        private DateTime _lastTime;
        private DateTime _startTime;

        private SpriteManager _spriteManager;
        public SpriteManager SpriteManager
        {
            get { return _spriteManager; }
            set { _spriteManager = value; }
        }
        #endregion

        /// <summary>
        /// initCamera has to run before the camera is handed to modelRender, or the model renderer
        /// would receive a null camera.
        /// </summary>
        public TileRenderSystem(SpriteBatch spriteBatch, SpriteManager spriteManager)
            : base(typeof(SpriteComponent), typeof(PhysicsComponent))
        {
            _spriteManager = spriteManager;
            _spriteBatch = spriteBatch;

            initCamera(_spriteBatch.GraphicsDevice);

            modelRender.Camera = this.Camera;
            modelRender.GraphicsDevice = spriteBatch.GraphicsDevice;
        }

        /// <summary>
        /// Creates the alpha effect, mask texture, tile map, particle renderer and particle entity
        /// query, all of which ProcessEntities depends on.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            modelRender.Initialize();

            // Only pixels with alpha below 120 pass the test, so only those write stencil values
            // during the mask pass.
            _alphaEffect = new AlphaTestEffect(_spriteBatch.GraphicsDevice)
            {
                AlphaFunction = CompareFunction.Less,
                ReferenceAlpha = 120,
            };
            _maskTex = _spriteManager.Content.Load<Texture2D>("Textures\\Masks\\mask_zone_3");
            _tileArrays = new Dictionary<int, Entity>();
            _startTime = _lastTime = DateTime.Now;
            _particleRenderer = new SpriteBatchRenderer()
            {
                GraphicsDeviceService = (IGraphicsDeviceService)_spriteManager.Content.ServiceProvider.GetService(typeof(IGraphicsDeviceService))
            };
            _particleRenderer.LoadContent(_spriteManager.Content);
            // Particle entities are queried from the world separately, so they need not carry a
            // SpriteComponent to be drawn.
            _particleAspect = Aspect.All(typeof(ParticleComponent), typeof(PhysicsComponent));
            _particleEntities = new Bag<Entity>(8192);
        }

        /// <summary>
        /// An active entity with a tile array is stored under its layer. Any other entity is looked
        /// up by value, and the first key mapped to it is removed.
        /// </summary>
        public override void OnChange(Entity e)
        {
            base.OnChange(e);
            modelRender.OnChange(e);
            TileArrayComponent tac;
            tac = e.GetComponent<TileArrayComponent>();
            if (e.isActive && tac != null)
            {
                _tileArrays[(int)tac.Layer] = e;
            }
            else
            {
                for (int i = 0; i < _tileArrays.Keys.Count; i++)
                {
                    if (_tileArrays[_tileArrays.Keys.ElementAt(i)] == e)
                    {
                        _tileArrays.Remove(_tileArrays.Keys.ElementAt(i));
                        // Stops after the first match, so one call removes at most one entry.
                        break;
                    }
                }
            }
        }

        public override void OnDisabled(Entity e)
        {
            base.OnDisabled(e);
            modelRender.OnDisabled(e);
        }

        public override void OnRemoved(Entity e)
        {
            base.OnRemoved(e);
            modelRender.OnRemoved(e);
        }

        public override void OnEnabled(Entity e)
        {
            base.OnEnabled(e);
            modelRender.OnEnabled(e);
        }

        public override void OnAdded(Entity e)
        {
            base.OnAdded(e);
            modelRender.OnAdded(e);
        }

        

        /// <summary>
        /// Called from ProcessEntities. It feeds the camera a GameTime built from wall-clock deltas
        /// and rebuilds the projection when the viewport size changes. On the first call _bounds is
        /// an empty rectangle, so buildMask runs unless the viewport is also empty.
        /// </summary>
        protected override void Begin()
        {
            DateTime now = DateTime.Now;
            elapsedGameTime = now - _lastTime;
            totalGameTime = now - _startTime;
            _lastTime = now;

            GameTime c_gt = new GameTime(totalGameTime, elapsedGameTime);
            _camera.Update(c_gt);
            // Update projection matrix
            if (_camera.Viewport.Bounds != _bounds)
            {
                buildMask();
            }
            // Combining the Fill view with the pixel projection puts tiles drawn through the alpha
            // effect where the sprite batch would put them.
            _alphaEffect.Projection = getViewMatrix(DISPLAYLAYER.Fill) * _projection;
        }

        protected override void ProcessEntities(Dictionary<int, Entity> entities)
        {
            Begin();

            //backgrounds
            _spriteBatch.Begin();
            // The background is stretched over the whole viewport with no camera transform.
            _spriteBatch.Draw(Globals.Levels.CURRENT_LEVEL_BG, _spriteBatch.GraphicsDevice.Viewport.Bounds, Color.White);
            _spriteBatch.End();

            fgEntities.Clear();

            //
            // Loop over each layer, drawing both tiles and relevant entities
            //
            for (int i = 0; i < 8; i++)
            {
                //Setup
                Rectangle vp = _camera.GetLayerFrustum(DISPLAYLAYER.Fill);
                // The culling rectangle is always the Fill frustum grown by 128 pixels per side,
                // whatever layer is being drawn.
                vp.Inflate(128, 128);

                // Immediate mode draws each sprite as it is submitted, using this layer's parallax
                // view.
                _spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, getViewMatrix((DISPLAYLAYER) i));

                if (i == (int)DISPLAYLAYER.ModelLayer)
                {
                    modelRender.Process();
                    // drawParicles ends and restarts the batch, so sprites after it are drawn with
                    // the Fill view matrix.
                    drawParicles();
                    //don't draw fill entities, they will be drawn in stencil layer
                    foreach (Entity e in entities.Values)
                    {
                        SpriteComponent sc = e.GetComponent<SpriteComponent>();
                        PhysicsComponent pc = e.GetComponent<PhysicsComponent>();
                        AnimationComponent ac = e.GetComponent<AnimationComponent>();
                        Vector2 pos = ConvertUnits.ToDisplayUnits(pc.Position);
                        // Bounds are inclusive on all four edges.
                        if (pos.X >= vp.Left && pos.X <= vp.Right && pos.Y >= vp.Top && pos.Y <= vp.Bottom)
                        {

                            PrefabComponent template = e.GetComponent<PrefabComponent>();
                            if (template != null)
                            {
                                // These prefabs are held back for the Fill pass. They are drawn
                                // only if DISPLAYLAYER.Fill comes after ModelLayer in the loop,
                                // because the list is empty before the ModelLayer pass runs.
                                if (template.Base == "attract_magnet_static" || template.Base == "repel_magnet_static" ||
                                    template.Base == "dual_magnet" || template.Base == "attract_magnet" ||
                                    template.Base == "repel_magnet" || template.Base == "switch")
                                {
                                    fgEntities.Add(e);
                                    continue;
                                }
                            }
                            //paint all other entities
                            if (sc != null && pc != null)
                                paintObject(sc, pc, ac);
                        }
                    }
                }
                else if (i == (int)DISPLAYLAYER.Fill)
                {
                    // Leaves a Fill-view batch open, so the held-back sprites draw with the
                    // default stencil state.
                    paintFillLayer();
                    foreach (Entity e in fgEntities)
                    {
                        SpriteComponent sc = e.GetComponent<SpriteComponent>();
                        PhysicsComponent pc = e.GetComponent<PhysicsComponent>();
                        AnimationComponent ac = e.GetComponent<AnimationComponent>();
                        if (sc != null && pc != null)
                            paintObject(sc, pc, ac);
                    }
                }
                else
                {
                    Entity tileArray;
                    // A layer with no registered tile array leaves tileArray null and draws
                    // nothing.
                    _tileArrays.TryGetValue(i, out tileArray);
                    //paint tiles
                    if (tileArray != null)
                        paintLayer(tileArray.GetComponent<TileArrayComponent>());
                }

                _spriteBatch.End();
            }
            
            End();
        }

        protected override void End()
        {
        }

        /// <summary>
        /// Zooming out twice from 1 stores 0.5 and sets 0.25, so CameraZoomIn then returns to 0.5,
        /// not 1.
        /// </summary>
        private const float zoomOutFactor = 0.5f;
        private float _zoomBeforeZoomOut = 1f;

        /// <summary>
        /// Zooms the camera out to show more of the level.
        /// </summary>
        public void CameraZoomOut()
        {
            _zoomBeforeZoomOut = _camera.Zoom;
            _camera.Zoom = _zoomBeforeZoomOut * zoomOutFactor;
        }

        /// <summary>
        /// Zooms the camera back in to where it was before CameraZoomOut.
        /// </summary>
        public void CameraZoomIn()
        {
            _camera.Zoom = _zoomBeforeZoomOut;
        }

        #region Privates
        /// <summary>
        /// A new camera is published through Globals.Camera.CAMERA and read back from it. Tracking
        /// is switched off, and one update with an empty GameTime makes the camera's matrices valid
        /// before the first frame.
        /// </summary>
        private void initCamera(GraphicsDevice graphicsDevice)
        {
            if (_camera == null)
            {
                Globals.Camera.CAMERA = new Camera2D(graphicsDevice.Viewport);
                _camera = Globals.Camera.CAMERA.Value;
            }
            else
            {
                _camera.RecenterOnOrigin();
                _camera.SetNeutralShot();
            }
            _camera.EnableTracking = false;
            _camera.Update(new GameTime());
        }

        private void buildMask()
        {
            _bounds = _camera.Viewport.Bounds;
            // Maps back-buffer pixels with (0,0) at the top left and (width,height) at the bottom
            // right.
            _projection = Matrix.CreateOrthographicOffCenter(
                0, _spriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth,
                _spriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight, 0,
                0, 1);
        }

        /// <summary>
        /// Restores the Fill-layer batch state that later draws expect.
        /// </summary>
        private void beginSpriteBatch()
        {
            _spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, getViewMatrix(DISPLAYLAYER.Fill));
        }

        private void paintFillLayer()
        {
            Entity entity;

#region StencilPass
            _tileArrays.TryGetValue((int)DISPLAYLAYER.Fill, out entity);

            //clear stencil buffer and draw mask in stencil buffer
            _spriteBatch.End();
            // Only the stencil is cleared, to 1; the color and depth arguments have no effect
            // here.
            _spriteBatch.GraphicsDevice.Clear(ClearOptions.Stencil, Color.White, 0, 1);
            // Fill tiles drawn here replace the stencil with 0 wherever they pass the alpha test.
            _spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, AlwaysStencilState, null, _alphaEffect, getViewMatrix(DISPLAYLAYER.Fill));
            if (entity != null)
            {
                TileArrayComponent tilearray = entity.GetComponent<TileArrayComponent>();
                if (tilearray != null)
                {
                    paintLayer(tilearray);
                }
            }
#endregion

#region ColorPass
            //tile the mask into each viewable area
            _spriteBatch.End();
            _spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, EqualStencilState, null, null, getViewMatrix(DISPLAYLAYER.Fill));

            //calculate worldspace coords where our first mask would be
            Vector2 worldPos = _camera.ConvertScreenToWorld(Vector2.Zero);
            Vector2 translatedMaskSize = ConvertUnits.ToSimUnits(_maskTex.Width, _maskTex.Height);
            // Dividing the world position by the mask size in simulation units gives a fractional
            // mask index.
            worldPos /= (translatedMaskSize);

            // Floor rounds negative indices down, so -0.3 becomes -1 and the first mask covers the
            // left edge.
            int x = (int)Math.Floor(worldPos.X);
            int y = (int)Math.Floor(worldPos.Y);

            Vector2 endPos = _camera.ConvertScreenToWorld(new Vector2(_camera.Viewport.Width, _camera.Viewport.Height)) / translatedMaskSize;

            // Ceiling makes the last column and row reach past the bottom-right corner.
            int ex = (int)Math.Ceiling(endPos.X);
            int ey = (int)Math.Ceiling(endPos.Y);

            // Walks row by row: with a start of -1 and ex of 2, each row draws columns -1, 0 and
            // 1. At least one mask is always drawn.
            while (true)
            {
                _spriteBatch.Draw(_maskTex, new Vector2(x * _maskTex.Width, y * _maskTex.Height), Color.White);
                x++;
                if (x >= ex)
                {
                    y++;
                    x = (int)Math.Floor(worldPos.X);
                    if (y >= ey)
                        break;
                }
            }
#endregion
            _spriteBatch.End();
            beginSpriteBatch();
        }

        /// <summary>
        /// Adds one simulation unit to the lower-right corner before converting, then one pixel to
        /// the width and height.
        /// </summary>
        private Rectangle getLayerBounds(DISPLAYLAYER layer)
        {
            //returns the cam viewport in the layer's worldspace
            Vector3 parallax = layer.GetParallax();
            Vector2 upperLeft = _camera.ConvertScreenToWorld(Vector2.Zero, parallax);
            Vector2 lowerRight = _camera.ConvertScreenToWorld(new Vector2(_camera.Viewport.Width, _camera.Viewport.Height), parallax);

            lowerRight.X = lowerRight.X + 1;
            lowerRight.Y = lowerRight.Y + 1;
            ConvertUnits.ToDisplayUnits(ref upperLeft, out upperLeft);
            ConvertUnits.ToDisplayUnits(ref lowerRight, out lowerRight);
            return new Rectangle((int)upperLeft.X, (int)upperLeft.Y, (int)(lowerRight.X - upperLeft.X + 1), (int)(lowerRight.Y - upperLeft.Y + 1));
        }

        /// <summary>
        /// Only tiles that GetTiles returns for the layer's frustum are drawn, at full opacity.
        /// </summary>
        private void paintLayer(TileArrayComponent tilearray)
        {
            float opacity = 1;
            Rectangle layerFrustum = _camera.GetLayerFrustum(tilearray.Layer);

            foreach (Tile tile in tilearray.GetTiles(layerFrustum))
            {
                Sprite sprite = tile.Sprite;
                Vector2 position = ConvertUnits.ToDisplayUnits(tile.Position);

                _spriteBatch.Draw(sprite.Texture, position + sprite.CenterOffset,
                sprite.SourceRectangle, Color.White * opacity, 0, sprite.Origin, 1, SpriteEffects.None, 0);
            }
        }
        
        /// <summary>
        /// When TintColor2 has nonzero alpha, the tint ping-pongs between the two colors. The color
        /// is taken before the step, and one sweep from 0 to 1 takes about 51 draws.
        /// </summary>
        private void paintObject(SpriteComponent sprite, PhysicsComponent physics, AnimationComponent anim)
        {
            Vector2 pos = ConvertUnits.ToDisplayUnits(physics.Position);

            if (sprite.Sprite != null && sprite.Enabled)
            {
                if (sprite.TintColor2.A != 0)
                {
                    float speed = 0.019607842f;
                    sprite.TintColor = Color.Lerp(sprite.TintColor1, sprite.TintColor2, sprite.LerpAmount);
                    if (sprite.LerpAmount < 1f && !sprite.LerpDown)
                    {
                        sprite.LerpAmount += speed;
                        if (sprite.LerpAmount >= 1f)
                            sprite.LerpDown = true;
                    }
                    else
                    {
                        sprite.LerpAmount -= speed;
                        // LerpAmount may fall just below 0 before the direction flips.
                        if (sprite.LerpAmount < 0)
                            sprite.LerpDown = false;
                    }
                }
                _spriteBatch.Draw(sprite.Sprite.Texture, pos + sprite.Sprite.CenterOffset,
                    sprite.Sprite.SourceRectangle, sprite.TintColor, physics.Rotation, sprite.Sprite.Origin, sprite.Scale, sprite.Effect, (int)sprite.Sprite.Layer);
            }
        }

        private Matrix getViewMatrix(DISPLAYLAYER layer)
        {
            return _camera.GetBatchViewMatrix(layer.GetParallax());
        }

        //
        // Particle Drawing Code
        //
        private Aspect _particleAspect;
        private Bag<Entity> _particleEntities;
        /// <summary>
        /// The current batch is ended because the particle renderer draws on its own. Particle
        /// entities come from the whole world's entity manager, and disabled ones are skipped.
        /// </summary>
        private void drawParicles()
        {
            _spriteBatch.End();
            Matrix projection = _camera.ModelProjection;
            Matrix view = _camera.ModelView;
            Vector3 camPos = Vector3.Zero;
            Rectangle vp = _camera.GetLayerFrustum(DISPLAYLAYER.Fill);
            // Grows the Fill frustum by 200 pixels horizontally and 384 vertically per side, a
            // wider margin than ProcessEntities uses.
            vp.Inflate(200, 384);
            ((SpriteBatchRenderer)_particleRenderer).Transformation = _camera.GetBatchViewMatrix(DISPLAYLAYER.Fill.GetParallax());

            _particleEntities.Clear();
            base.World.EntityManager.GetEntities(_particleAspect, ref _particleEntities);
            Point cp = default(Point);
            Matrix world;
            Vector3 pos;
            Vector3 physicsPos;
            foreach (Entity entity in _particleEntities)
            {
                if (!entity.Enabled)
                    continue;
                PhysicsComponent pc = entity.GetComponent<PhysicsComponent>();
                physicsPos = new Vector3(pc.Position, 0);
                pos = ConvertUnits.ToDisplayUnits(physicsPos);
                cp.X = (int)pos.X;
                cp.Y = (int)pos.Y;
                if (vp.Contains(cp))
                {
                    ParticleComponent component = entity.GetComponent<ParticleComponent>();
                    if (component != null && component.Effect != null)
                    {
                        world = Matrix.CreateRotationZ(pc.Rotation) * Matrix.CreateTranslation(pos);
                        _particleRenderer.RenderEffect(component.Effect.Effect, ref world, ref view, ref projection, ref camPos);
                    }
                }
            }
            // Reopens the batch with the Fill view for the rest of the ModelLayer pass.
            beginSpriteBatch();
        }
        #endregion
    }
}
