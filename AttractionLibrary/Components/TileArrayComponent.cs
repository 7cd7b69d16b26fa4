using System.Collections.Generic;
using Artemis;
using Microsoft.Xna.Framework;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// Provides a representation of an entity that consists of a collection of tiles.
    /// It is designed to provide similar functionality to a tile map.
    /// </summary>
    public class TileArrayComponent : Component
    {
        /// <summary>
        /// The layer on which to draw the tiles.
        /// </summary>
        DISPLAYLAYER _layer;
        public DISPLAYLAYER Layer { get { return _layer; } set { _layer = value; } }

        /// <summary>
        /// A structure used to house queries of the tile array.
        /// </summary>
        List<Tile> _results = new List<Tile>(512);

        /// <summary>
        /// The tiles that make up the entity.
        /// </summary>
        QuadTree<Tile> _tileQT = new QuadTree<Tile>(-512, -512, 2048, 2048);
        public void Add(Tile tile)
        {
            _tileQT.Add(tile);
        }
        public void Remove(Tile tile)
        {
            _tileQT.Remove(tile);
        }
        /// <summary>
        /// Returns the shared results list, not a copy; the next GetTiles or GetTile call clears
        /// and refills it, so callers must finish with or copy the result first.
        /// </summary>
        public List<Tile> GetTiles(Rectangle bounds)
        {
            _results.Clear();
            _tileQT.GetObjects(bounds, ref _results);
            return _results;
        }

        /// <summary>
        /// Get the tile at supplied grid location, or null if there is no tile.
        /// </summary>
        public Tile GetTile(Vector2 position)
        {
            // The quad tree is queried in display units, so the grid position is converted and a
            // 1x1 rectangle at that point is used.
            Vector2 p = ConvertUnits.ToDisplayUnits(position);
            Rectangle r = new Rectangle((int)p.X, (int)p.Y, 1, 1);
            _results.Clear();
            _tileQT.GetObjects(r, ref _results);
            foreach (var t in _results)
            {
                // Candidates are matched by exact equality against the unconverted position, so
                // only a tile at exactly that position is returned.
                if (t.Position == position) return t;
            }
            return null;
        }

        public void Clear()
        {
            _tileQT.Clear();
        }

        public IEnumerable<Tile> GetTiles()
        {
            return _tileQT.GetAllObjects();
        }

        /// <summary>
        /// The entity this TileArray is attached to, for easier reference.
        /// Needed for changing the layer.
        /// </summary>
        Entity _parentEntity;
        public Entity ParentEntity { get { return _parentEntity; } set { _parentEntity = value; } }

        public TileArrayComponent() : base() { }
        public TileArrayComponent(Entity parentEntity)
        {
            _parentEntity = parentEntity;
        }
    }
}
