// Stand-in for Artemis: the world. It creates entities (plainly or from a named IEntityTemplate), queues their
// refreshes and deletions, and on Update applies those (telling every system through OnChange, in registration
// order) and then runs the systems registered for the given ExecutionType, lowest layer first.
using System;
using System.Collections.Generic;

namespace Artemis
{
    public enum ExecutionType
    {
        UpdateSynchronous,
        UPDATE,
        DRAW,
    }

    public interface IEntityTemplate
    {
        Entity BuildEntity(Entity e, EntityWorld world, params object[] args);
    }

    public class EntityWorld
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, IEntityTemplate> templates = new Dictionary<string, IEntityTemplate>();
        private readonly List<Entity> pendingRefresh = new List<Entity>();
        private readonly List<Entity> pendingDelete = new List<Entity>();
        private int nextId;

        public EntityWorld()
        {
            EntityManager = new EntityManager();
            TagManager = new TagManager();
            GroupManager = new GroupManager();
            SystemManager = new SystemManager(this);
        }

        public EntityManager EntityManager { get; }

        public TagManager TagManager { get; }

        public GroupManager GroupManager { get; }

        public SystemManager SystemManager { get; }

        // Milliseconds passed to the last Update.
        public float ElapsedTime { get; private set; }

        public int Delta { get; set; }

        public float DeltaSeconds { get; set; }

        public Entity CreateEntity()
        {
            Entity e;
            lock (sync)
                e = new Entity(this, ++nextId);
            EntityManager.Add(e);
            return e;
        }

        public Entity CreateEntity(string templateName, params object[] args)
        {
            IEntityTemplate template;
            lock (sync)
                templates.TryGetValue(templateName, out template);
            if (template == null)
                throw new KeyNotFoundException("No entity template named '" + templateName + "'.");
            return template.BuildEntity(CreateEntity(), this, args);
        }

        public void SetEntityTemplate(string name, IEntityTemplate template)
        {
            lock (sync)
                templates[name] = template;
        }

        public void DeleteEntity(Entity e)
        {
            if (e == null || !e.isActive)
                return;
            e.isActive = false;
            TagManager.Unregister(e);
            GroupManager.Remove(e);
            lock (sync)
                pendingDelete.Add(e);
        }

        internal void RefreshEntity(Entity e)
        {
            lock (sync)
            {
                if (e.RefreshPending)
                    return;
                e.RefreshPending = true;
                pendingRefresh.Add(e);
            }
        }

        /// <summary>
        /// The processAttributes argument has no effect in this stub, which only calls Initialize
        /// on each registered system; in Artemis, true makes the world scan loaded assemblies for
        /// attributed systems and entity templates and register them.
        /// </summary>
        public void InitializeAll(bool processAttributes)
        {
            foreach (EntitySystem s in SystemManager.AllSystems())
                s.Initialize();
        }

        public void Update(float delta, ExecutionType type)
        {
            ElapsedTime = delta;
            ApplyChanges();
            foreach (EntitySystem s in SystemManager.SystemsFor(type))
                s.Process();
        }

        private void ApplyChanges()
        {
            Entity[] refreshed, deleted;
            lock (sync)
            {
                refreshed = pendingRefresh.ToArray();
                pendingRefresh.Clear();
                deleted = pendingDelete.ToArray();
                pendingDelete.Clear();
                foreach (Entity e in refreshed)
                    e.RefreshPending = false;
            }

            EntitySystem[] systems = SystemManager.AllSystems();
            foreach (Entity e in refreshed)
                foreach (EntitySystem s in systems)
                    s.OnChange(e);

            foreach (Entity e in deleted)
            {
                EntityManager.Remove(e);
                foreach (EntitySystem s in systems)
                    s.OnChange(e);
            }
        }
    }
}
