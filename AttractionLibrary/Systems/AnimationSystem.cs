/*
 * Advances every entity's animation player by the wall-clock time since the previous pass. Begin
 * stamps the time, Process hands each entity the same delta, and End keeps the stamp for the next
 * pass.
 */
using System;

using Artemis;

using AttractionLibrary.Components;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary.Systems
{
    /// <summary>
    /// Updates animation components.
    /// </summary>
    public class AnimationSystem : ParallelEntityProcessingSystem
    {
        private DateTime _lastUpdate;
        private DateTime _updateTime;

        public AnimationSystem()
            : base(typeof(AnimationComponent))
        {
        }

        protected override void Begin()
        {
            base.Begin();
            _updateTime = DateTime.Now;
            // On the first pass the last stamp is still MinValue, so it is set to now and the
            // first delta is zero.
            if (_lastUpdate == DateTime.MinValue) _lastUpdate = _updateTime;
        }

        public override void Process(Entity entity)
        {
            TimeSpan deltaTime = _updateTime - _lastUpdate;
            var animCom = entity.GetComponent<AnimationComponent>();
            if (animCom != null && animCom.AnimationPlayer != null)
            {
                animCom.AnimationPlayer.Update(deltaTime);
            }
        }

        protected override void End()
        {
            base.End();
            _lastUpdate = _updateTime;
        }
    }
}
