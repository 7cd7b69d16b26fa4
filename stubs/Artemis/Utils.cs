// Stand-in for Artemis: Bag<T>, a plain growable list, and Aspect, a set of component types an entity
// must all have (used with EntityManager.GetEntities).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Artemis
{
    public class Bag<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        public Bag(int capacity) { items = new List<T>(capacity); }

        public int Count { get { return items.Count; } }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(T item) { items.Add(item); }

        public void Clear() { items.Clear(); }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Aspect
    {
        private readonly Type[] types;

        private Aspect(Type[] types) { this.types = types ?? Type.EmptyTypes; }

        public static Aspect All(params Type[] types) { return new Aspect(types); }

        internal bool Matches(Entity e) { return e.HasAll(types); }
    }
}
