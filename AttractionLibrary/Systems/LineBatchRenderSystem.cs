/*
 * An Artemis entity system over entities that have a LineBatchComponent. The constructor builds a
 * LineBatch on the given graphics device and keeps the camera; Begin and End pass straight on to
 * the base class.
 */
using AttractionLibrary.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Artemis;

namespace AttractionLibrary.Systems
{
    public class LineBatchRenderSystem : EntityProcessingSystem
    {
        private Camera2D _camera;
        private LineBatch _lineBatch;

        public LineBatchRenderSystem(GraphicsDevice graphics, Camera2D camera) : base(typeof(LineBatchComponent)) 
        {
            this._lineBatch = new LineBatch(graphics);
            this._camera = camera;
        }

        protected override void Begin()
        {
            base.Begin();
        }

        public override void Process(Entity entity)
        {

        }

        protected override void End()
        {
            base.End();
        }
    }
}
