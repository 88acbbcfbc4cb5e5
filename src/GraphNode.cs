using System;
using System.Collections.Generic;

namespace VelbeNix
{
	/// <summary>
	/// A cluster of a generated puzzle, as a node of the graph of touching clusters. val is its
	/// colour (0 until coloured). While equateByDegree is set, sorting puts the nodes with the most
	/// neighbours first, the order the generator's greedy colouring needs.
	/// </summary>
	public class GraphNode : IComparable<GraphNode>
	{
		public int val;
		public bool equateByDegree;

		private List<GraphNode> neighbours = new List<GraphNode> ();

		public GraphNode (int id)
		{
		}

		/// <summary>
		/// Joins the two nodes; the edge is known to both, and joining twice changes nothing.
		/// </summary>
		public void Connect (GraphNode other)
		{
			if (other == this || neighbours.Contains (other))
				return;
			neighbours.Add (other);
			other.neighbours.Add (this);
		}

		public bool ValueInNeighbour (int value)
		{
			foreach (GraphNode neighbour in neighbours)
			{
				if (neighbour.val == value)
					return true;
			}
			return false;
		}

		/// <summary>
		/// By degree, most neighbours first, while equateByDegree is set; otherwise by colour.
		/// </summary>
		public int CompareTo (GraphNode other)
		{
			if (equateByDegree)
				return other.neighbours.Count.CompareTo (neighbours.Count);
			return val.CompareTo (other.val);
		}
	}
}
