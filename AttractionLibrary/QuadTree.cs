/*
 * Stores objects by rectangle so that a query for an area only visits nodes whose bounds meet it.
 * Add walks down to the deepest existing child that fully contains the object and keeps it there.
 * A node that grows past its capacity splits into four quarters and re-adds its objects, pushing
 * down those that fit a quarter. Remove follows the same path, so it relies on an item's Rect
 * being the same as when it was added.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AttractionLibrary
{
    /// <summary>
    /// A quad tree of objects found by their rectangles. An object stays in the
    /// smallest node that holds it whole; objects outside the tree stay in the root.
    /// </summary>
    public class QuadTree<T> where T : IQuadStorable
    {
        /// <summary>
        /// A node splits when it holds more than this, so on its 17th object.
        /// </summary>
        private const int _nodeCapacity = 16;
        /// <summary>
        /// A node splits only while it is at least twice this wide, and only width is checked. A
        /// 256-wide root splits into 128-wide nodes, which split into 64-wide nodes, which stay
        /// leaves.
        /// </summary>
        private const int _minimumSize = 64;

        private Rectangle _bounds;
        private List<T> _objects = new List<T>();
        private QuadTree<T>[] _children;

        public QuadTree(int x, int y, int width, int height)
        {
            _bounds = new Rectangle(x, y, width, height);
        }

        public void Add(T item)
        {
            QuadTree<T> child = childHolding(item.Rect);
            if (child != null)
            {
                child.Add(item);
                return;
            }

            _objects.Add(item);
            // Objects that straddle a child boundary stay in this node, and once children exist
            // this node never splits again.
            if (_children == null && _objects.Count > _nodeCapacity && _bounds.Width >= _minimumSize * 2)
            {
                split();
            }
        }

        public bool Remove(T item)
        {
            QuadTree<T> child = childHolding(item.Rect);
            // Tries the child whose bounds hold the rectangle first, then this node's own list;
            // returns false when neither has the item.
            return (child != null && child.Remove(item)) || _objects.Remove(item);
        }

        /// <summary>
        /// results must not be null; matches are appended to what it already holds.
        /// </summary>
        public void GetObjects(Rectangle area, ref List<T> results)
        {
            foreach (T item in _objects)
            {
                if (area.Intersects(item.Rect))
                {
                    results.Add(item);
                }
            }

            if (_children != null)
            {
                foreach (QuadTree<T> child in _children)
                {
                    if (area.Intersects(child._bounds))
                    {
                        child.GetObjects(area, ref results);
                    }
                }
            }
        }

        public List<T> GetAllObjects()
        {
            List<T> results = new List<T>(_objects);
            if (_children != null)
            {
                foreach (QuadTree<T> child in _children)
                {
                    results.AddRange(child.GetAllObjects());
                }
            }
            return results;
        }

        public void Clear()
        {
            _objects.Clear();
            // Dropping the children returns the tree to a single empty node.
            _children = null;
        }

        private QuadTree<T> childHolding(Rectangle rect)
        {
            if (_children != null)
            {
                foreach (QuadTree<T> child in _children)
                {
                    if (child._bounds.Contains(rect))
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        private void split()
        {
            // Odd sizes give the right and lower quarters the extra unit: width 129 splits into 64
            // and 65.
            int halfWidth = _bounds.Width / 2;
            int halfHeight = _bounds.Height / 2;
            _children = new QuadTree<T>[]
            {
                new QuadTree<T>(_bounds.X, _bounds.Y, halfWidth, halfHeight),
                new QuadTree<T>(_bounds.X + halfWidth, _bounds.Y, _bounds.Width - halfWidth, halfHeight),
                new QuadTree<T>(_bounds.X, _bounds.Y + halfHeight, halfWidth, _bounds.Height - halfHeight),
                new QuadTree<T>(_bounds.X + halfWidth, _bounds.Y + halfHeight, _bounds.Width - halfWidth, _bounds.Height - halfHeight)
            };

            // The old list is swapped out before re-adding so Add can fill a fresh one. With
            // _children now set, Add sends each object that fits a quarter down and keeps the rest
            // here. For a 256 by 256 root, a 10-wide object at x 120 crosses x 128 and stays in
            // the root.
            List<T> objects = _objects;
            _objects = new List<T>();
            foreach (T item in objects)
            {
                Add(item);
            }
        }
    }
}
