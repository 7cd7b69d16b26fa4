// Stand-in for Artemis: components. Component is the empty base of all the game's components;
// ComponentTypeManager hands out one ComponentType per component class, for Entity.GetComponent(ComponentType).
using System;
using System.Collections.Generic;

namespace Artemis
{
    public abstract class Component
    {
    }

    public sealed class ComponentType
    {
        internal ComponentType(Type type) { Type = type; }

        internal Type Type { get; }
    }

    public static class ComponentTypeManager
    {
        private static readonly Dictionary<Type, ComponentType> types = new Dictionary<Type, ComponentType>();

        public static ComponentType GetTypeFor(Type type)
        {
            lock (types)
            {
                ComponentType ct;
                if (!types.TryGetValue(type, out ct))
                {
                    ct = new ComponentType(type);
                    types[type] = ct;
                }
                return ct;
            }
        }
    }
}
