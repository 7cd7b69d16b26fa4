using Artemis;

namespace AttractionLibrary
	{
    /// <summary>
    /// A quad tree node interface for marking classes that can be stored within a QuadTree.
    /// </summary>
    public interface IQuadStorable
        {
        /// <summary>
        /// An XNA Rectangle has integer fields, so these bounds are whole units.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle Rect { get; }
        }
	}
