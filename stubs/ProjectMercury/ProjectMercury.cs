// Stand-in for the Mercury particle engine (ProjectMercury), written from the game's calls only.
// It holds an effect's data (loaded by MonoGame's ContentManager from XML assets built with
// XmlImporter + PassThroughProcessor) but simulates and draws no particles.
// Serialized members, in XML order: ParticleEffect: Name, Emitters;
// Emitter: ParticleTextureAssetPath, ReleaseColour, ReleaseScale, Modifiers; BoxEmitter: Width;
// ScaleInterpolator3: InitialScale, FinalScale. Attraction/Content/ParticleEffects/sparks.xml is an example asset.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Proxies;

namespace ProjectMercury
{
    public class ParticleEffect
    {
        private readonly List<ParticleEffectProxy> _proxies = new List<ParticleEffectProxy>();

        public string Name { get; set; }
        public List<Emitter> Emitters { get; set; } = new List<Emitter>();

        public void Update(float seconds) { }
        public void Trigger(ref Vector3 position) { }
        public void Terminate() { }

        internal void Register(ParticleEffectProxy proxy) { _proxies.Add(proxy); }
        public void UnRegister(ParticleEffectProxy proxy) { _proxies.Remove(proxy); }
    }

    // Release colour as three [min,max] channel ranges: Min holds the lower bounds of R, G, B, Max the upper.
    public struct ColourRange
    {
        public Vector3 Min { get; set; }
        public Vector3 Max { get; set; }

        // "[r0,r1];[g0,g1];[b0,b1]"
        public static ColourRange Parse(string value)
        {
            string[] channels = value.Split(';');
            if (channels.Length != 3)
                throw new FormatException("ColourRange needs three [min,max] ranges: " + value);
            float[] min = new float[3], max = new float[3];
            for (int i = 0; i < 3; i++)
            {
                string[] bounds = channels[i].Trim().TrimStart('[').TrimEnd(']').Split(',');
                if (bounds.Length != 2)
                    throw new FormatException("Bad channel range: " + channels[i]);
                min[i] = float.Parse(bounds[0], CultureInfo.InvariantCulture);
                max[i] = float.Parse(bounds[1], CultureInfo.InvariantCulture);
            }
            return new ColourRange { Min = new Vector3(min[0], min[1], min[2]), Max = new Vector3(max[0], max[1], max[2]) };
        }
    }

    public static class Counters
    {
        public static void StartFrame() { }
    }
}

namespace ProjectMercury.Proxies
{
    public class ParticleEffectProxy
    {
        public ParticleEffect Effect { get; }

        public ParticleEffectProxy(ParticleEffect effect)
        {
            Effect = effect;
            effect?.Register(this);
        }
    }
}

namespace ProjectMercury.Emitters
{
    public abstract class Emitter
    {
        [ContentSerializerIgnore]
        public Texture2D ParticleTexture { get; set; }

        public string ParticleTextureAssetPath { get; set; }
        public ColourRange ReleaseColour { get; set; }
        public float ReleaseScale { get; set; }
        public List<Modifier> Modifiers { get; set; } = new List<Modifier>();

        public void Initialise() { }
    }

    public class BoxEmitter : Emitter
    {
        public float Width { get; set; }
    }
}

namespace ProjectMercury.Modifiers
{
    public abstract class Modifier
    {
    }

    public class ScaleInterpolator3 : Modifier
    {
        public float InitialScale { get; set; }
        public float FinalScale { get; set; }
    }
}

namespace ProjectMercury.Renderers
{
    public abstract class AbstractRenderer
    {
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public virtual void LoadContent(ContentManager content) { }

        public abstract void RenderEffect(ParticleEffect effect, ref Matrix worldMatrix, ref Matrix viewMatrix,
            ref Matrix projectionMatrix, ref Vector3 cameraPosition);
    }

    // Draws nothing: the stand-in has no particles to draw.
    public class SpriteBatchRenderer : AbstractRenderer
    {
        public Matrix Transformation { get; set; }

        public override void RenderEffect(ParticleEffect effect, ref Matrix worldMatrix, ref Matrix viewMatrix,
            ref Matrix projectionMatrix, ref Vector3 cameraPosition) { }
    }
}
