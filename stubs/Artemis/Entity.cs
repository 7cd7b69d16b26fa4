// Stand-in for Artemis: an entity, i.e. a unique id with at most one component per component class.
// Tag and Group register with the world's TagManager/GroupManager at once; Refresh and Delete are queued
// and take effect for the systems at the world's next Update.
using System;
using System.Collections.Generic;

namespace Artemis
{
    public sealed class Entity
    {
        private readonly EntityWorld world;
        private readonly List<Component> components = new List<Component>();
        private string tag;
        private string group;

        internal Entity(EntityWorld world, int id)
        {
            this.world = world;
            Id = id;
            Enabled = true;
            isActive = true;
        }

        internal int Id { get; }

        internal bool RefreshPending { get; set; }

        public bool Enabled { get; set; }

        public bool isActive { get; internal set; }

        public string Tag
        {
            get { return tag; }
            set
            {
                world.TagManager.Unregister(this);
                tag = value;
                if (isActive && !string.IsNullOrEmpty(value))
                    world.TagManager.Register(value, this);
            }
        }

        public string Group
        {
            get { return group; }
            set
            {
                world.GroupManager.Remove(this);
                group = value;
                if (isActive && !string.IsNullOrEmpty(value))
                    world.GroupManager.Add(value, this);
            }
        }

        public IEnumerable<Component> Components
        {
            get { return components.ToArray(); }
        }

        public void AddComponent(Component component)
        {
            if (component == null)
                return;
            int i = IndexOf(component.GetType());
            if (i >= 0)
                components[i] = component;
            else
                components.Add(component);
        }

        public void AddComponent<T>(T component) where T : Component
        {
            AddComponent((Component)component);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(ComponentType type)
        {
            return GetComponent(type.Type);
        }

        public bool HasComponent<T>() where T : Component
        {
            return IndexOf(typeof(T)) >= 0;
        }

        public void RemoveComponent<T>() where T : Component
        {
            int i = IndexOf(typeof(T));
            if (i >= 0)
                components.RemoveAt(i);
        }

        public void Refresh()
        {
            world.RefreshEntity(this);
        }

        public void Delete()
        {
            world.DeleteEntity(this);
        }

        internal Component GetComponent(Type type)
        {
            int i = IndexOf(type);
            return i >= 0 ? components[i] : null;
        }

        internal bool HasAll(Type[] types)
        {
            foreach (Type t in types)
                if (IndexOf(t) < 0)
                    return false;
            return true;
        }

        private int IndexOf(Type type)
        {
            for (int i = 0; i < components.Count; i++)
                if (components[i].GetType() == type)
                    return i;
            return -1;
        }
    }
}
