using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary
{
    /// <summary>
    /// A 2D camera on a viewport. Its position is in simulation units; it follows a
    /// tracking body and gives the view matrices of each parallax layer.
    /// A parallax vector scales the scrolling (X, Y) and the zoom (Z) of a layer.
    /// </summary>
    public class Camera2D
    {
        private const float _trackingSpeed = 5f;

        private Viewport _viewport;

        public Camera2D(Viewport viewport)
        {
            _viewport = viewport;
            Zoom = 1f;
        }

        public Viewport Viewport
        {
            get { return _viewport; }
        }

        /// <summary>The point the camera looks at, in simulation units.</summary>
        public Vector2 Position { get; set; }

        public float Zoom { get; set; }

        /// <summary>Shift of the shot from the tracked body, in simulation units.</summary>
        public Vector2 Offset { get; set; }

        public Body TrackingBody { get; set; }

        public bool EnableTracking { get; set; }

        public void SetNeutralShot()
        {
            Zoom = 1f;
            Offset = Vector2.Zero;
        }

        public void RecenterOnOrigin()
        {
            Position = Vector2.Zero;
        }

        public void MoveToTarget()
        {
            if (TrackingBody != null)
            {
                Position = TrackingBody.Position + Offset;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (EnableTracking && TrackingBody != null)
            {
                // Each update closes elapsed seconds × 5 of the gap. At 1/60 s that is about 8%.
                // Frames of 0.2 s or longer snap straight to the target.
                float amount = Math.Min(1f, (float)gameTime.ElapsedGameTime.TotalSeconds * _trackingSpeed);
                Position = Vector2.Lerp(Position, TrackingBody.Position + Offset, amount);
            }
        }

        public Matrix GetBatchViewMatrix(Vector3 parallax)
        {
            Vector2 position = ConvertUnits.ToDisplayUnits(Position);
            float scale = Zoom * parallax.Z;
            // The layer is translated by the scaled position, zoomed about the origin, then moved
            // so that the origin sits at the viewport centre. Parallax X and Y scale only the
            // scrolling.
            return Matrix.CreateTranslation(-position.X * parallax.X, -position.Y * parallax.Y, 0f) *
                   Matrix.CreateScale(scale, scale, 1f) *
                   Matrix.CreateTranslation(_viewport.Width * 0.5f, _viewport.Height * 0.5f, 0f);
        }

        /// <summary>
        /// The part of a layer that the viewport shows, in display units.
        /// </summary>
        public Rectangle GetLayerFrustum(DISPLAYLAYER layer)
        {
            Vector3 parallax = layer.GetParallax();
            Vector2 upperLeft = ConvertUnits.ToDisplayUnits(ConvertScreenToWorld(Vector2.Zero, parallax));
            Vector2 lowerRight = ConvertUnits.ToDisplayUnits(ConvertScreenToWorld(new Vector2(_viewport.Width, _viewport.Height), parallax));
            // Width and height round up so partly shown pixels count. The corner is truncated
            // toward zero.
            return new Rectangle((int)upperLeft.X, (int)upperLeft.Y,
                (int)Math.Ceiling(lowerRight.X - upperLeft.X), (int)Math.Ceiling(lowerRight.Y - upperLeft.Y));
        }

        public Matrix ModelView
        {
            get { return GetBatchViewMatrix(Globals.Paralax.MIDDLE_GROUND); }
        }

        public Matrix ModelProjection
        {
            // Top is 0 and bottom is the height, so y grows downward as with SpriteBatch. Depth
            // runs from -1000 to 1000.
            get { return Matrix.CreateOrthographicOffCenter(0, _viewport.Width, _viewport.Height, 0, -1000f, 1000f); }
        }

        public Vector2 ConvertScreenToWorld(Vector2 screen)
        {
            return ConvertScreenToWorld(screen, Globals.Paralax.MIDDLE_GROUND);
        }

        /// <summary>
        /// Converts a point of the screen to simulation units in the layer of the given parallax.
        /// </summary>
        public Vector2 ConvertScreenToWorld(Vector2 screen, Vector3 parallax)
        {
            // Zoom and parallax.Z must be nonzero, or the view matrix cannot be inverted.
            return ConvertUnits.ToSimUnits(Vector2.Transform(screen, Matrix.Invert(GetBatchViewMatrix(parallax))));
        }
    }
}
