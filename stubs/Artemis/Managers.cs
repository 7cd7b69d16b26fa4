// Stand-in for Artemis: the world's managers. EntityManager knows the live entities, TagManager maps a tag to
// one entity, GroupManager maps a group name to its entities, SystemManager holds the systems by execution
// type and layer. Tag and group tables are locked because the game reads groups while a level loads on
// another thread.
using System;
using System.Collections.Generic;

namespace Artemis
{
    public class EntityManager
    {
        private readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();

        internal EntityManager() { }

        // A snapshot, so callers may delete entities while iterating it.
        public IEnumerable<Entity> ActiveEntities
        {
            get
            {
                var list = new List<Entity>();
                lock (entities)
                    foreach (Entity e in entities.Values)
                        if (e.isActive)
                            list.Add(e);
                return list;
            }
        }

        public Bag<Component> GetAllComponents<T>() where T : Component
        {
            var bag = new Bag<Component>(16);
            lock (entities)
                foreach (Entity e in entities.Values)
                {
                    Component c = e.isActive ? e.GetComponent(typeof(T)) : null;
                    if (c != null)
                        bag.Add(c);
                }
            return bag;
        }

        public void GetEntities(Aspect aspect, ref Bag<Entity> result)
        {
            lock (entities)
                foreach (Entity e in entities.Values)
                    if (e.isActive && aspect.Matches(e))
                        result.Add(e);
        }

        internal void Add(Entity e)
        {
            lock (entities)
                entities[e.Id] = e;
        }

        internal void Remove(Entity e)
        {
            lock (entities)
                entities.Remove(e.Id);
        }
    }

    public class TagManager
    {
        private readonly Dictionary<string, Entity> byTag = new Dictionary<string, Entity>();

        internal TagManager() { }

        public Entity GetEntity(string tag)
        {
            if (tag == null)
                return null;
            lock (byTag)
            {
                Entity e;
                byTag.TryGetValue(tag, out e);
                return e;
            }
        }

        internal void Register(string tag, Entity e)
        {
            lock (byTag)
                byTag[tag] = e;
        }

        internal void Unregister(Entity e)
        {
            if (string.IsNullOrEmpty(e.Tag))
                return;
            lock (byTag)
            {
                Entity current;
                if (byTag.TryGetValue(e.Tag, out current) && current == e)
                    byTag.Remove(e.Tag);
            }
        }
    }

    public class GroupManager
    {
        private readonly Dictionary<string, List<Entity>> byGroup = new Dictionary<string, List<Entity>>();
        private readonly Dictionary<Entity, string> groupOf = new Dictionary<Entity, string>();

        internal GroupManager() { }

        public string GetGroupOf(Entity e)
        {
            lock (byGroup)
            {
                string group;
                groupOf.TryGetValue(e, out group);
                return group;
            }
        }

        public IEnumerable<Entity> GetEntities(string group)
        {
            lock (byGroup)
            {
                List<Entity> list;
                return byGroup.TryGetValue(group, out list) ? list.ToArray() : new Entity[0];
            }
        }

        internal void Add(string group, Entity e)
        {
            lock (byGroup)
            {
                List<Entity> list;
                if (!byGroup.TryGetValue(group, out list))
                    byGroup[group] = list = new List<Entity>();
                list.Add(e);
                groupOf[e] = group;
            }
        }

        internal void Remove(Entity e)
        {
            lock (byGroup)
            {
                string group;
                if (!groupOf.TryGetValue(e, out group))
                    return;
                groupOf.Remove(e);
                byGroup[group].Remove(e);
            }
        }
    }

    public class SystemManager
    {
        private readonly EntityWorld world;
        private readonly List<EntitySystem> all = new List<EntitySystem>();
        private readonly Dictionary<ExecutionType, List<KeyValuePair<int, EntitySystem>>> byType =
            new Dictionary<ExecutionType, List<KeyValuePair<int, EntitySystem>>>();

        internal SystemManager(EntityWorld world) { this.world = world; }

        public T SetSystem<T>(T system, ExecutionType type, int layer) where T : EntitySystem
        {
            system.World = world;
            all.Add(system);
            List<KeyValuePair<int, EntitySystem>> list;
            if (!byType.TryGetValue(type, out list))
                byType[type] = list = new List<KeyValuePair<int, EntitySystem>>();
            int i = 0;
            while (i < list.Count && list[i].Key <= layer)
                i++;
            list.Insert(i, new KeyValuePair<int, EntitySystem>(layer, system));
            return system;
        }

        public T GetSystem<T>() where T : EntitySystem
        {
            foreach (EntitySystem s in all)
                if (s is T)
                    return (T)s;
            return null;
        }

        internal EntitySystem[] AllSystems()
        {
            return all.ToArray();
        }

        internal EntitySystem[] SystemsFor(ExecutionType type)
        {
            List<KeyValuePair<int, EntitySystem>> list;
            if (!byType.TryGetValue(type, out list))
                return new EntitySystem[0];
            var systems = new EntitySystem[list.Count];
            for (int i = 0; i < list.Count; i++)
                systems[i] = list[i].Value;
            return systems;
        }
    }
}
