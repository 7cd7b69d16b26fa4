using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary
{
    /// <summary>
    /// Batches lines for debug drawing on a graphics device.
    /// </summary>
    public class LineBatch
    {
        private GraphicsDevice _graphicsDevice;

        /// <summary>
        /// The device is only stored; no drawing state is created here.
        /// </summary>
        public LineBatch(GraphicsDevice graphicsDevice)
        {
            _graphicsDevice = graphicsDevice;
        }
    }
}
