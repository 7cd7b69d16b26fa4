// Stand-in for Artemis: entity systems. An EntitySystem keeps the entities that are active, enabled and have all
// of its component types, updated through OnChange (which fires OnAdded/OnRemoved/OnDisabled/OnEnabled), and
// Process() runs Begin, ProcessEntities over them, End. It needs no world for that, so a system that no world
// runs can be fed by hand. The *ProcessingSystem classes call Process(Entity) for each entity, one at a time.
using System;
using System.Collections.Generic;

namespace Artemis
{
    public abstract class EntitySystem
    {
        protected EntityWorld world;
        private readonly Type[] types;
        private readonly Dictionary<int, Entity> actives = new Dictionary<int, Entity>();
        private readonly Dictionary<int, Entity> disabled = new Dictionary<int, Entity>();

        protected EntitySystem(params Type[] componentTypes)
        {
            types = componentTypes ?? Type.EmptyTypes;
        }

        public EntityWorld World
        {
            get { return world; }
            internal set { world = value; }
        }

        public virtual void Initialize() { }

        public virtual void OnChange(Entity e)
        {
            bool hasAll = e.HasAll(types);
            bool matches = e.isActive && e.Enabled && hasAll;

            if (matches)
            {
                if (actives.ContainsKey(e.Id))
                    return;
                actives[e.Id] = e;
                if (disabled.Remove(e.Id))
                    OnEnabled(e);
                else
                    OnAdded(e);
            }
            else if (actives.Remove(e.Id))
            {
                if (e.isActive && hasAll)
                {
                    disabled[e.Id] = e;
                    OnDisabled(e);
                }
                else
                    OnRemoved(e);
            }
            else if (!(e.isActive && hasAll) && disabled.Remove(e.Id))
            {
                // Added once, then disabled, now deleted or missing a component.
                OnRemoved(e);
            }
        }

        public virtual void OnAdded(Entity e) { }

        public virtual void OnRemoved(Entity e) { }

        public virtual void OnDisabled(Entity e) { }

        public virtual void OnEnabled(Entity e) { }

        public void Process()
        {
            Begin();
            ProcessEntities(actives);
            End();
        }

        protected virtual void Begin() { }

        protected virtual void ProcessEntities(Dictionary<int, Entity> entities) { }

        protected virtual void End() { }
    }

    public abstract class EntityProcessingSystem : EntitySystem
    {
        protected EntityProcessingSystem(params Type[] componentTypes) : base(componentTypes) { }

        public abstract void Process(Entity e);

        protected override void ProcessEntities(Dictionary<int, Entity> entities)
        {
            foreach (Entity e in entities.Values)
                Process(e);
        }
    }

    // Runs sequentially: nothing here is thread-safe.
    public abstract class ParallelEntityProcessingSystem : EntityProcessingSystem
    {
        protected ParallelEntityProcessingSystem(params Type[] componentTypes) : base(componentTypes) { }
    }
}
