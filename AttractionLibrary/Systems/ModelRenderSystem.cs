/*
 * An Artemis system that draws entities having a ModelComponent. Begin runs once per pass: it
 * resets depth and stencil, reads the camera view and sets the device state for 3D drawing.
 * Process then has each entity's skinned model player draw itself with the camera. GraphicsDevice
 * and Camera are public fields, and both must be assigned before Begin runs or it throws
 * NullReferenceException.
 */
using Artemis;
using AttractionLibrary.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AttractionLibrary.Animation;

namespace AttractionLibrary.Systems
{
    public class ModelRenderSystem : EntityProcessingSystem
    {
        public GraphicsDevice GraphicsDevice;
        public Camera2D Camera;

        private Matrix view;

        public ModelRenderSystem()
            : base(typeof(ModelComponent))
        {

        }

        protected override void Begin()
        {
            // Clears only depth (to 1.0) and stencil (to 1), leaving the color buffer so that what
            // is already drawn stays; the color argument has no effect with these options.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Stencil,
                       new Color(255, 255, 255, 255), 1.0f, 1);

            view = Camera.ModelView;

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;

            // These overwrite the settings just above, so models are drawn opaque with the default
            // depth test, counterclockwise culling and anisotropic wrap sampling on sampler 0.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        public override void Process(Entity e)
        {
            // Drawing relies on the AnimationComponent rather than the ModelComponent; an entity
            // with no AnimationComponent, or whose player is not a SkinnedModelAnimationPlayer, is
            // skipped.
            AnimationComponent anim = e.GetComponent<AnimationComponent>();
            if (anim == null) return;

            SkinnedModelAnimationPlayer m = anim.AnimationPlayer as SkinnedModelAnimationPlayer;
            if(m != null)
            {
                m.Draw(Camera);
            }
        }
    }
}
