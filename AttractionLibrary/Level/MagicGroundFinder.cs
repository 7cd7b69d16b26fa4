using System;
using System.Collections.Generic;
using Artemis;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

using AttractionLibrary.Components;
using System.Linq;

namespace AttractionLibrary.Level
{
	/// <summary>
	/// Turns the fill tiles of a world into ground outlines. Each tile adds its edges to one shared
	/// graph, edges that two tiles share cancel, and the rest of the graph is walked into vertex
	/// lists.
	/// </summary>
	public class MagicGroundFinder
	{	

		// Okay so. This is how this works.
		// For every place that requires ground vertices, scan the map for tilearraycomponents, and specifically check for fill layers
		// Handcode adjacencies for the tile types so that no tile overlaps another tile.
		// Once the adjacency lists are built (done in this loop while checking tiles), start from some arbitrary node with only one adjacent neighbor.(or just start from any node at all, whatever)
		// Loop over adjacent nodes until reaching the end. Treat places that required a direction change as new polygons and start building those, removing all polygons in the adjacency list as you go.
		// If the node density turns out to be xzophe dense, throw out collinear vertices that aren't on the tile corners.
		
		/// <summary>
		/// Handcodin tiles for polygon collisions (exciting stuff)
		/// </summary>
		/// <param name="world">The entity world whose fill tile arrays are scanned.</param>
		public FarseerPhysics.Common.Vertices[] FindGround( EntityWorld world )
		{
			// Components that are not tile arrays are dropped by the as cast below.
			Bag<Component> components = world.EntityManager.GetAllComponents<TileArrayComponent>();
			Map map = new Map();
			
			foreach( Component component in components ) // Foreach tilearray...
			{
				TileArrayComponent tilearray = component as TileArrayComponent;
				if( tilearray != null && tilearray.Layer == DISPLAYLAYER.Fill ) // And is a fill array...
				{
					// Some commonly repeated lists of vertices.
					Vector2 fDiag = new Vector2(0.5f, -0.5f), 
							mDiag = new Vector2(0.5f, 0f),
							mXDiag = new Vector2(0f, 0.5f);
						
					// Tile corners sit at Position ± 0.5 on each axis, so a tile is one unit wide.
					// fDiag is the corner (+0.5, -0.5), mDiag the side midpoint (+0.5, 0) and
					// mXDiag (0, +0.5), and their negations give the opposite sides. All fill
					// arrays feed one map, so coincident edges from tiles of different arrays
					// cancel too.
					foreach( Tile tile in tilearray.GetTiles() ) // Foreach tile in that array...
					{
						// Find the abbreviated name of the tile, exclude "AngleTile:" and any other potential prefix.
						var split = tile.Sprite.Name.LastIndexOf(':');
						// LastIndexOf gives -1 when there is no ':', so the whole name is used.
						var name = tile.Sprite.Name.Substring(split+1);

						// I realize it's dumb just to do actual string comparisons here, but with this switch we aren't wasting any time creating objects that won't be entered into the map.
						switch(name)
						{
							// Names not listed add nothing, so such tiles produce no ground. Each
							// edge goes through Map.AddAdjacency, which toggles: an edge added
							// twice, as by two touching tiles, disappears and only the outer
							// boundary remains. Keys must be bit-equal for this, e.g. 0 + 0.5 from
							// one tile and 1 - 0.5 from its neighbour.
							case "tr_45":
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + Vector2.One*.5f );
								break;
							case "tl_45":
								map.AddAdjacency( tile.Position - fDiag,  				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,  				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f, 	      tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag, 			      tile.Position - fDiag );
								break;
							case "br_45":
								map.AddAdjacency( tile.Position + Vector2.One*.5f, 	      tile.Position - fDiag );
								map.AddAdjacency( tile.Position + fDiag, 	              tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 			      tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + fDiag, 			      tile.Position - fDiag );
								break;
							case "bl_45":
								map.AddAdjacency( tile.Position - fDiag,  				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,  				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f, 	      tile.Position - fDiag );
								map.AddAdjacency( tile.Position - Vector2.One*.5f, 		  tile.Position + Vector2.One*.5f );
								break;
							case "tl1_30":
								map.AddAdjacency( tile.Position - fDiag,  				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,  				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f, 	      tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag, 			      tile.Position + mDiag );
								map.AddAdjacency( tile.Position - fDiag, 			      tile.Position + mDiag );
								break;
							case "tl2_30":
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag, 				  tile.Position - Vector2.One*.5f );
								break;
							case "tr1_30":
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 				  tile.Position - Vector2.One*.5f );
								break;
							case "tr2_30":
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f, 	 	  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag, 				  tile.Position - Vector2.One*.5f );
								break;
							case "br1_30":
								map.AddAdjacency( tile.Position - fDiag,  				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,  				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f, 		  tile.Position - fDiag );
								break;
							case "br2_30":	
								map.AddAdjacency( tile.Position - mDiag, 			      tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag, 				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 			      tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f, 		  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag, 				  tile.Position - mDiag );
								break;
							case "bl1_30":	
								map.AddAdjacency( tile.Position - Vector2.One*.5f, 	 	  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag, 				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One*.5f );
								break;
							case "bl2_30":
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								break;
							case "tophalf":
								map.AddAdjacency( tile.Position - Vector2.One*.5f,  	  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One*.5f );
								break;
							case "bothalf":
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								break;
							// und1 and und2 share one outline.
							case "und1":
							case "und2":
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f,		  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position - fDiag );
								break;
							case "tl_corner":
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f,		  tile.Position - mXDiag );
								map.AddAdjacency( tile.Position - mXDiag,				  tile.Position - new Vector2(.35355f,.35355f) );
								map.AddAdjacency( tile.Position - new Vector2(.35355f,.35355f),	tile.Position - mDiag );
								break;
							case "tr_corner":
								map.AddAdjacency( tile.Position - mXDiag,				  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,	 			  tile.Position + new Vector2(.35355f,-.35355f) );
								map.AddAdjacency( tile.Position + new Vector2(.35355f,-.35355f),	tile.Position - mXDiag );
								break;
							case "bl_corner":
								map.AddAdjacency( tile.Position + mXDiag,				  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,	 			  tile.Position - new Vector2(.35355f,-.35355f) );
								map.AddAdjacency( tile.Position - new Vector2(.35355f,-.35355f),	tile.Position + mXDiag );
								break;
							case "br_corner":
								map.AddAdjacency( tile.Position + mXDiag,			      tile.Position + new Vector2(.35355f,.35355f) );
								map.AddAdjacency( tile.Position + new Vector2(.35355f,.35355f),		tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position + mXDiag );
								break;
							case "top":
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One * .5f );
								map.AddAdjacency( tile.Position - Vector2.One *.5f,		  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,				  tile.Position + new Vector2(.44194f,-.35355f) );
								map.AddAdjacency( tile.Position + new Vector2(.44194f,-.35355f),	tile.Position + new Vector2(.3125f,-.5f) );
								map.AddAdjacency( tile.Position + new Vector2(.3125f,-.5f),		tile.Position - new Vector2( .3125f, .5f ) );
								map.AddAdjacency( tile.Position - new Vector2( .3125f, .5f),	tile.Position - new Vector2( .44194f,.35355f ) );
								map.AddAdjacency( tile.Position - new Vector2( .44194f,.35355f),	tile.Position - mDiag );
								break;
							case "bot":
								map.AddAdjacency( tile.Position + mDiag,			      tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - new Vector2(.44194f,-.35355f) );
								map.AddAdjacency( tile.Position - new Vector2(.44194f,-.35355f),	tile.Position - new Vector2(.3125f,-.5f) );
								map.AddAdjacency( tile.Position - new Vector2(.3125f,-.5f),		tile.Position + new Vector2( .3125f, .5f ) );
								map.AddAdjacency( tile.Position + new Vector2( .3125f, .5f),	tile.Position + new Vector2( .44194f,.35355f ) );
								map.AddAdjacency( tile.Position + new Vector2( .44194f,.35355f),	tile.Position + mDiag );
								break;
							case "leftcap":
								map.AddAdjacency( tile.Position + mXDiag,				  tile.Position - fDiag );
								map.AddAdjacency( tile.Position - fDiag,				  tile.Position - mDiag );
								map.AddAdjacency( tile.Position - mDiag,				  tile.Position - Vector2.One*.5f );
								map.AddAdjacency( tile.Position - Vector2.One*.5f,		  tile.Position - mXDiag );
								map.AddAdjacency( tile.Position - mXDiag,				  tile.Position - new Vector2(.35355f, .44194f) );
								map.AddAdjacency( tile.Position - new Vector2(.35355f, .44194f),	tile.Position - new Vector2(.5f,.3125f) );
								map.AddAdjacency( tile.Position - new Vector2(.5f,.3125f),		tile.Position - new Vector2(.5f,-.3125f) );
								map.AddAdjacency( tile.Position - new Vector2(.5f,-.3125f),		tile.Position - new Vector2(.35355f, -.44194f) );
								map.AddAdjacency( tile.Position - new Vector2(.35355f, -.44194f),	tile.Position + mXDiag );
								break;
							case "rightcap":
								map.AddAdjacency( tile.Position - mXDiag,				  tile.Position + fDiag );
								map.AddAdjacency( tile.Position + fDiag,				  tile.Position + mDiag );
								map.AddAdjacency( tile.Position + mDiag,				  tile.Position + Vector2.One*.5f );
								map.AddAdjacency( tile.Position + Vector2.One*.5f,		  tile.Position + mXDiag );
								map.AddAdjacency( tile.Position + mXDiag,				  tile.Position + new Vector2(.35355f, .44194f) );
								map.AddAdjacency( tile.Position + new Vector2(.35355f, .44194f),	tile.Position + new Vector2(.5f,.3125f) );
								map.AddAdjacency( tile.Position + new Vector2(.5f,.3125f),		tile.Position + new Vector2(.5f,-.3125f) );
								map.AddAdjacency( tile.Position + new Vector2(.5f,-.3125f),		tile.Position + new Vector2(.35355f, -.44194f) );
								map.AddAdjacency( tile.Position +  new Vector2(.35355f, -.44194f),	tile.Position - mXDiag );
								break;
						}
					}
				}
			}
			List<Vertices> polygons = new List<Vertices>();
			// Every pass removes at least one node or edge, so the loop ends. Each pass yields one
			// list, which is open when the chain had two ends.
			while( map.Nodes.Count > 0 ) // This loops until the whole tilearray's topology is covered and disconnects are respected
			{
				Vertices vertices = new Vertices();

				MapNode node = findStartCandidate(map);
				// A node is left with no edges when all of its edges cancelled, and it is dropped
				// without output.
				if (node.Adjacencies.Count == 0) // Lone vertex
				{
					map.Nodes.Remove(node.Key);
					continue;
				}
				vertices.Add(node.Key); // Start node always gets added.
				Vector2 lastvertex = node.Key; // Because this is a directional edge change pointer, the directionality of the edge acts as a kind of memory of where we came from.
				map.Nodes.TryGetValue( node.Adjacencies.FirstOrDefault(), out node );
				// Edges are deleted at both ends as they are walked, so the walk never goes back
				// along one.
				map.RemoveAdjacency( node.Key, lastvertex );

				// A node pruned by RemoveAdjacency is still held in node, and its empty set ends
				// the walk.
				while( node != null && node.Adjacencies.Count() > 0 )
				{		
					// So! remember how edge directionality is important?
					// Edges are removed from the adjacency lists as we walk them.
					Vector2 next = node.Adjacencies.First();
					// Only corners are kept: a vertex whose two edges have the same slope is
					// skipped.
					if ( directionChange(lastvertex, node.Key, next) || node.Adjacencies.Count == 0 )// Figure out if we change angles
					{
						vertices.Add(node.Key); // If we do, this was a good vertex and we want to keep it.
					}
					
					lastvertex = node.Key; // Anyway, keep going. 
					map.Nodes.TryGetValue(next, out node);
					map.RemoveAdjacency( node.Key, lastvertex );
				}
				if (node.Key != vertices[0]) // A closed outline ends on its start vertex, which is already in.
					vertices.Add(node.Key);
				polygons.Add(vertices);
			}
			return polygons.ToArray();
		}

		/// <summary>
		/// Finds a node with exactly one adjacency, or any node if there is none.
		/// </summary>
		/// <param name="map">Reference to the map being searched</param>
		/// <returns>A MapNode</returns>
		private MapNode findStartCandidate(Map map) //Could definitely be more selective.
		{
			// Starting at a node with one edge walks an open chain from its end instead of
			// splitting it in two. Closed loops have no such node, so any node is taken, and
			// dictionary order decides between candidates.
			foreach( var kvp in map.Nodes )
			{
				if( kvp.Value.Adjacencies.Count == 1)
					return kvp.Value;
			}
			
			// Callers only come here with a non-empty map, since First throws on an empty one.
			return map.Nodes.Values.First();
		}

		/// <summary>
		/// Compares slopes only, so a reversal along the same line also counts as straight. A
		/// vertical edge divides by zero and gives ±Infinity. (0,0)→(0,1)→(0,2) gives +Infinity
		/// twice and counts as straight, while (0,0)→(1,0)→(1,1) gives 0 against +Infinity and
		/// counts as a change.
		/// </summary>
		private bool directionChange(Vector2 node1, Vector2 node2, Vector2 node3 )
		{
			float slope1 = (node2.Y - node1.Y) / (node2.X - node1.X);
			float slope2 = (node3.Y - node2.Y) / (node3.X - node2.X);
			return (slope1 != slope2);
		}


		/// <summary>
		/// One outline vertex, keyed by its position.
		/// </summary>
		private class MapNode // vertex in the map
		{
			public Vector2 Key;
			private FarseerPhysics.Common.HashSet<Vector2> _adjacencies = new FarseerPhysics.Common.HashSet<Vector2>(); // Uses farseerphysics hashset

			public void AddAdjacency( Vector2 adjacent ) // add a node and if it's already there remove it
			{
				if( !this._adjacencies.Add( adjacent ) ) // Add tells whether the record was new; if not, it is removed instead
				{
					this._adjacencies.Remove( adjacent );
				}
			}

			public void RemoveAdjacency( Vector2 adjacent )
			{
				this._adjacencies.Remove( adjacent );
			}
			public FarseerPhysics.Common.HashSet<Vector2> Adjacencies
			{
				get
				{
					return this._adjacencies;
				}
			}
		}

		/// <summary>
		/// Undirected graph of outline vertices. Edges are stored at both ends, and every change
		/// goes through Map so the two ends agree.
		/// </summary>
		private class Map
		{
			private Dictionary<Vector2, MapNode> _nodes = new Dictionary<Vector2, MapNode>();

			/// <summary>
			/// Creates either endpoint on first use and toggles the edge at both ends. A cancelled
			/// edge leaves its nodes in the map, perhaps with no edges, and FindGround drops those
			/// as lone vertices.
			/// </summary>
			public void AddAdjacency( Vector2 node, Vector2 adjacent )
			{
				MapNode obj;
				this._nodes.TryGetValue( node, out obj );	// Try to get an object stored in the _nodes dictionary list on Vector2 key node
				if( obj == null )
				{
					obj = new MapNode() { Key = node };
					_nodes[ node ] = obj;
				}
				obj.AddAdjacency( adjacent );

				_nodes.TryGetValue( adjacent, out obj );
				if( obj == null )
				{
					obj = new MapNode() { Key = adjacent };
					_nodes[adjacent] = obj;
				}
				obj.AddAdjacency( node );
			}

			/// <summary>
			/// Removes the edge at both ends and prunes a node once it has no edges left. Ends that
			/// are absent are ignored.
			/// </summary>
			public void RemoveAdjacency( Vector2 node, Vector2 adjacent )
			{
				MapNode obj;
				this._nodes.TryGetValue( node, out obj );

				if( obj != null )
				{
					obj.RemoveAdjacency( adjacent );
					if( obj.Adjacencies.Count == 0)
					{
						this._nodes.Remove( node ); // Pruning blank nodes keeps map iterations from being a massive timesink.
					}
				}

				this._nodes.TryGetValue( adjacent, out obj );

				if( obj != null )
				{
					obj.RemoveAdjacency( node );
					if (obj.Adjacencies.Count == 0)
					{
						this._nodes.Remove( adjacent );
					}
				}
			}

			/// <summary>
			/// This is the live dictionary, and FindGround removes nodes from it directly.
			/// </summary>
			public Dictionary<Vector2, MapNode> Nodes
			{
				get
				{
					return this._nodes;
				}
			}
		}
	}
}
