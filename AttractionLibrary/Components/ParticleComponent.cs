/*
 * Holds what an entity needs to run one particle effect: a name or a ProjectMercury effect proxy,
 * an optional parent entity, and flags for attaching to a body or a sprite. Equality looks only at
 * Name, AttachToBody and SpriteAttached, so the effect, the parent and Enabled never change the
 * result.
 */
using System;

using Artemis;

using ProjectMercury;
using ProjectMercury.Proxies;
using ProjectMercury.Renderers;

namespace AttractionLibrary.Components
    {
    public class ParticleComponent : Component
        {
        private Artemis.Entity _parentEntity = null;

        public Artemis.Entity ParentEntity
            {
            get { return _parentEntity; }
            set { _parentEntity = value; }
            }
        private bool _attachToBody = false;

        public bool AttachToBody
            {
            get { return _attachToBody; }
            set { _attachToBody = value; }
            }

        public bool SpriteAttached { get; set; }
        private ParticleEffectProxy _effect = null;

        public ParticleEffectProxy Effect
            {
            get { return _effect; }
            set { _effect = value; }
            }
        public bool Enabled { get; set; }
        private string _name;

        public string Name
            {
            get { return _name; }
            set { _name = value; }
            }
		
		public ParticleComponent() {}
		
        /// <summary>
        /// The name is the PARTICLETYPE member's name. This overload sets AttachToBody, while the
        /// string overload sets SpriteAttached and leaves AttachToBody false.
        /// </summary>
        public ParticleComponent(PARTICLETYPE p, bool attached)
            {
			_name = EnumTools.GetName<PARTICLETYPE>(p);
            _attachToBody = attached;
            }

        public ParticleComponent(string name, bool attached)
            {
            _name = name;
            SpriteAttached = attached;
            }

        /// <summary>
        /// Construction from an effect alone leaves Name null and both flags false, so any two such
        /// components compare equal whatever their effects.
        /// </summary>
        public ParticleComponent(ParticleEffectProxy p)
            {
            _effect = p;
            }

        public ParticleComponent(ParticleEffectProxy p, Entity parentEntity)
            {
            _effect = p;
            _parentEntity = parentEntity;
            }


        public override bool Equals(Object obj)
            {
            if (obj == null)
                return false;

            ParticleComponent pc = obj as ParticleComponent;

            // Casting to Object makes this a plain reference null check rather than a call into
            // the overloaded ==.
            if ((System.Object)pc == null)
                return false;

            return this == pc;
            }

        public static bool operator == (ParticleComponent a, ParticleComponent b)
            {
            if (ReferenceEquals(a, b))
                return true;

            if ((Object)a == null || (Object)b == null)
                return false;

            return ((a.Name == b.Name) &&
                    (a.AttachToBody == b.AttachToBody) &&
                    (a.SpriteAttached == b.SpriteAttached));
            }

        public static bool operator != (ParticleComponent a, ParticleComponent b)
            {
            return !(a == b);
            }
        }
    }
