namespace VelbeNix
{
	public class GraphNode
	{
		public int val;
		public bool equateByDegree;

		public GraphNode (int id)
		{
		}

		public void Connect (GraphNode other)
		{
		}

		public bool ValueInNeighbour (int value)
		{
			return false;
		}
	}
}
