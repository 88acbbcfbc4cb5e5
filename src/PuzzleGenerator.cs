/*
 * Builds a random 6-column by 9-row crystal board made of connected clusters, reproducible from
 * the seed and difficulty. Generate splits the 54 cells into cluster sizes and spreads each
 * cluster's cells over consecutive columns. It then drops the clusters into the columns in random
 * order while keeping each cluster's column segments touching. Next it records which clusters
 * touch while removing them in reverse order, letting the cells above fall. Finally it colours
 * that graph greedily and returns null when more than five colours are needed; GeneratePuzzle
 * retries with new seeds until a board passes.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace VelbeNix
{
	public class PuzzleGenerator
	{
		public int seed;
		public int difficulty;
		public Random rand;
		public int clusterNumber;
		/// <summary>
		/// The board as [column,row], where row 0 fills first; each cell holds a cluster ID, or -1
		/// when empty.
		/// </summary>
		public int[,] clusterData = new int[6,9];
		/// <summary>
		/// Cell count of each cluster in each column. There are 18 slots because the smallest size,
		/// 3, splits 54 cells into at most 18 clusters.
		/// </summary>
		public int[,] columnClusterNumber = new int[6,18];
		public int[] clusterTotal = new int[18];
		public int[] clusterMaxTotal = new int[18];
		/// <summary>
		/// Holds the cells assigned per column while sizes are spread; it is then cleared and
		/// reused as each column's stack height during insertion.
		/// </summary>
		public int[] columnHeight = new int[6];
		public int[] clusterOrder = new int[18];
		public static char[] alpha = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
		
		public int minClusterSize = 5;
		public int maxClusterSize = 10;
		public GraphNode[] nodes = new GraphNode[18];

		public PuzzleGenerator(int seed, int difficulty)
		{
			this.seed = seed;
			this.difficulty = difficulty;
		}

		public List<CrystalType>[] Generate()
		{
			// A fresh Random per call means the same seed and difficulty always give the same
			// board.
			rand = new Random(seed);

			int i,j;
			int size;
			int sizeSum;
			int randSum;
			int randTop;
			int mcnum; //min cluster number
			int taken;
			int available;
			int chosen;
			int chosenIndex;
			int[] available_clusters = new int[9];
			int clusterID;
			bool[] clusters_used = new bool[18];
			
			bool changed; //flag for constraint reconciliator
			int pos_top;
			int pos_bottom;
			int neighbour_top;
			int neighbour_bottom;
			int spot;

			int nodeColumn;
			int nodeRow;
			int offsetX;
			int offsetY;
			int direction;
			int shift;

			int[,] graphClone = new int[6,9];

			int maxColour;
			bool work;
			List<GraphNode> node_list;

			int r,c;
			List<CrystalType>[] ret;

			// Higher difficulty gives smaller clusters and therefore more of them; any value
			// outside 1 to 5 uses sizes 7 to 10.
			switch(difficulty)
			{
			default: 
				minClusterSize = 7;
				maxClusterSize = 10;
				break;
			case 1: 
				minClusterSize = 4;
				maxClusterSize = 7;
				break;
			case 2:
				minClusterSize = 3;
				maxClusterSize = 5;
				break;
			case 3:
				minClusterSize = 3;
				maxClusterSize = 4;
				break;
			case 4:
			case 5:
				minClusterSize = 3;
				maxClusterSize = 3;
				break;
			}

			//Initialize the Cluster Data
			for(i = 0; i < 6; i++)
				for(j = 0; j < 9; j++)
					clusterData[i,j] = -1;
			
			//Generate the list of cluster top sizes
		
			sizeSum = 54;
		
			while(sizeSum >= minClusterSize)
			{
				// Random.Next excludes its upper bound, so sizes run from min to max-1, and when
				// min equals max it returns min. Difficulties 4 and 5 therefore make exactly 18
				// clusters of 3.
				size = rand.Next(minClusterSize, maxClusterSize);
				clusterMaxTotal[clusterNumber] = size;
				sizeSum -= size;
				clusterNumber++;
			}

			// Any overshoot is taken off the last cluster: with 8 cells left, drawing 9 leaves -1
			// and the last cluster shrinks to 8.
			if(sizeSum < 0)
			{
				clusterMaxTotal[clusterNumber-1] += sizeSum; //remainder makes up the extra if negative
				sizeSum = 0;
			}

			// A remainder smaller than the minimum is spread one cell at a time over random
			// clusters other than the last.
			if(sizeSum > 0)
			{
				while(sizeSum > 0)
				{
					sizeSum--;
					clusterMaxTotal[rand.Next(clusterNumber-1)]++;
				}
			}

			sizeSum = 0;
	
			for(i = 0; i < clusterNumber; i++)
				sizeSum += clusterMaxTotal[i];

		
			//Compute the cluster number amount for each column:

			for(i = 0; i <  6; i++)
			{
				// A cluster already started and not yet full gets one cell here, so its cells stay
				// in consecutive columns.
				for(j = 0; j < clusterNumber; j++)
				{
					if(clusterTotal[j] > 0 && clusterTotal[j] < clusterMaxTotal[j])
					{
						columnClusterNumber[i,j] = 1;
						clusterTotal[j]++;
						columnHeight[i]++;
					}
				}


				for(j = 0; j < clusterNumber; j++)
				{
					if(clusterTotal[j] > clusterMaxTotal[j] )
						continue;

					randSum = clusterMaxTotal[j] - clusterTotal[j];

					if(randSum > 9 - columnHeight[i])
						randSum = 9 - columnHeight[i];

					// An unstarted cluster takes at least one cell in this column; a started one may
					// take zero, so it can end here.
					randTop = clusterTotal[j] == 0 ? 1 : 0;

					if(randSum > 0)
					{ //Pick a random number, between 1 - randSum.
						if(i == 5)
							taken = randSum;
						else
							taken = rand.Next(randTop, randSum);
						
						clusterTotal[j] += taken;
						columnClusterNumber[i,j] += taken;
						columnHeight[i] += taken;
					}

				}
			
				// Tops the column up to 9 cells, using clusters already present here that still
				// have room.
				if(columnHeight[i] < 9)
				{
					available_clusters = new int[9];
					available = 0;

					for(j = 0; j < clusterNumber; j++)
					{
						if(columnClusterNumber[i,j] > 0 && clusterTotal[j] < clusterMaxTotal[j])
						{
							available_clusters[available] = j;
							available++;
						}
					}

					while(columnHeight[i] < 9)
					{
						chosenIndex = rand.Next(available);
						chosen = available_clusters[chosenIndex];
						
						columnClusterNumber[i,chosen]++;
						clusterTotal[chosen]++;
						columnHeight[i]++;
						
						if(clusterTotal[chosen] >= clusterMaxTotal[chosen])
						{
							// Swap-remove of a full cluster: the last available entry takes its
							// slot.
							available--;
							available_clusters[chosenIndex] = available_clusters[available];
							
						}
					}
				}
				
			}

		
			for(i = 0; i < 6; i++)
				columnHeight[i] = 0;


		
			//Assign the clusters, while mantaining constraints and randomness:
			
			for(i = 0; i < clusterNumber; i++) 
			{
				// Picks the mcnum-th unused cluster ID. For example, with IDs 0 and 2 used and
				// mcnum 2, the scan stops at ID 3.
				mcnum = rand.Next(1, clusterNumber - i);
				
				clusterID = -1;
				do
				{
					clusterID += 1;
					if(!clusters_used[clusterID])
						mcnum--;
				}while(mcnum > 0);
				
				clusters_used[clusterID] = true;
				clusterOrder[i] = clusterID;
				int minCol = 0;
				int maxCol = 0;
				bool start = false;

				for(j = 0; j < 6; j++)
				{
					if(start)
					{
						if(columnClusterNumber[j,clusterID] > 0)
							maxCol = j;
						continue;
					}

					if(columnClusterNumber[j,clusterID] > 0)
					{
						minCol = j;
						maxCol = j;
						start = true;
					}
				}

				// A cluster confined to one column is simply stacked on top of that column.
				if(minCol == maxCol)
				{
					//If the cluster only resides in one column, there is no need to reconcile it with 
					InsertBlocks(minCol, columnHeight[minCol], columnClusterNumber[minCol, clusterID], clusterID);
					continue;
					
				}

				// Each spanned column's bound starts at its current stack height, the highest row
				// where this cluster's segment can start.
				int[] columnBounds = new int[6];
				for(j = minCol; j <= maxCol; j++)
					columnBounds[j] = columnHeight[j];
				
				//CONSTRAINT RECONCILIATION:

				do // This part of the algorithm guarentees that placing the clusters randomly will not break connectedness constraints:
				{
					changed = false;
					for(j = minCol; j < maxCol; j++)
					{
						pos_top = columnBounds[j] + columnClusterNumber[j, clusterID] - 1;  //compute the where in the cluster would be pushed
						pos_bottom = columnBounds[j];										// to by the upper and bottom limits of the neighbouring cluster

						neighbour_top = columnBounds[j+1] + columnClusterNumber[j+1, clusterID] - 1;
						neighbour_bottom = columnBounds[j+1];

						// Example: a segment at row 5 of size 1 beside a neighbour covering rows 2
						// to 3 gives 5 > 3, so this bound drops by 2 to row 3 and the two segments
						// overlap.
						if(pos_bottom > neighbour_top)
						{
							columnBounds[j] -= pos_bottom - neighbour_top; //lower this column so it still touches the neighbour
							changed = true;
						}

						if(neighbour_bottom > pos_top)
						{
							columnBounds[j+1] -= neighbour_bottom - pos_top; //lower the neighbour so it still touches this column
							changed = true;
						}
					}

				}while(changed);

				// The first column's start is drawn below its bound. Each following column's range
				// is then narrowed so its segment overlaps the one just placed and stays within
				// its own bound.
				pos_top = columnBounds[minCol];
				pos_bottom = 0;
				
				for(j = minCol; j <= maxCol; j++)
				{
					spot = rand.Next(pos_bottom, pos_top);

					InsertBlocks(j, spot, columnClusterNumber[j, clusterID], clusterID);
					
					if(j < 5)
					{
					pos_top = spot + columnClusterNumber[j,clusterID] - 1; // compute the size of the current column
					pos_bottom = spot - columnClusterNumber[j+1, clusterID] + 1;

					if(pos_top > columnBounds[j+1])
						pos_top = columnBounds[j+1];
					
					if(pos_bottom < 0)
						pos_bottom = 0;
					}
				}
			}

			for(i=0; i < clusterNumber; i++)
				nodes[i] = new GraphNode(i);

			for(j = 0; j < 6; j++)
				for(nodeRow = 0; nodeRow < 9; nodeRow++)
					graphClone[j,nodeRow] = clusterData[j,nodeRow];
		


			// Clusters are taken apart in reverse insertion order on a copy of the board. Each
			// cell links its cluster to any other cluster in the four neighbouring cells, then is
			// cleared to -1.
			for(j = clusterNumber-1; j >= 0; j--)
			{
				i = clusterOrder[j];

				for(nodeColumn = 0; nodeColumn < 6; nodeColumn++)
				{
					if(columnClusterNumber[nodeColumn, i] > 0)
					{
						for(nodeRow = 0; nodeRow < 9; nodeRow++)
						{
							if(graphClone[nodeColumn, nodeRow] == i)
							{
								offsetX = 0;
								offsetY = 0;
							
								for(direction = 0; direction < 4; direction++)
								{
									switch(direction)
									{
									case 0: offsetX = 0; offsetY = 1; break;
									case 1: offsetX = 0; offsetY = -1; break;
									case 2: offsetX = 1; offsetY= 0; break;
									case 3: offsetX= -1; offsetY = 0; break;
									}

									if(nodeColumn + offsetX >= 0 && nodeColumn + offsetX < 6 && nodeRow + offsetY >= 0 && nodeRow + offsetY < 9)
									{
										if(graphClone[nodeColumn + offsetX, nodeRow + offsetY] != i && graphClone[nodeColumn + offsetX, nodeRow + offsetY] >= 0)
											nodes[i].Connect(nodes[graphClone[nodeColumn + offsetX, nodeRow + offsetY]]);
									}
								}

								graphClone[nodeColumn,nodeRow] = -1;
							}
						 }
					}
				}

				//Begin Clean:
				for(r = 0; r < 6; r++)
				{
					if(columnClusterNumber[r,i] > 0)
					{
						// Collapses the column over cleared cells and fills the top with -2. The
						// clean loop shifts only on -1, so these empty tops are not moved again,
						// and the >= 0 test skips them when linking.
						for(c = 8; c >= 0; c--)
						{
							if(graphClone[r,c] == -1)
							{
								for(shift = c; shift < 8; shift++)
								{
									graphClone[r,shift] = graphClone[r,shift+1];
								}
								graphClone[r,8] = -2;
							}
						}
					}

				}
				
				//End Clean
			}

	   
			//create graph:

			node_list = new List<GraphNode>();


			for(clusterID = 0; clusterID < clusterNumber; clusterID++)
			{
				nodes[clusterID].equateByDegree = true; // This is needed for the sort, but it makes the neighbour calculations in sort for first pass 0
				node_list.Add(nodes[clusterID]);
				
			}

			node_list.Sort();

			foreach(GraphNode tmp in node_list)
				tmp.equateByDegree = false;

			// Each node, in sorted order, takes the smallest value from 1 upward for which
			// ValueInNeighbour is false.
			foreach(GraphNode OuterloopNode in node_list)
			{ 
				i = 0;
				
				do
				{	work = false;
					i++;
					if(OuterloopNode.ValueInNeighbour(i))
						 work = true;

				}while(work);
			
				OuterloopNode.val = i;
			}
		
			maxColour = 0;
			
			for(c = 8; c >= 0; c--)
				for(r = 0; r < 6; r++)
				if(nodes[clusterData[r,c]].val > maxColour)
					maxColour = nodes[clusterData[r,c]].val;

			// Values 6 and up would map to Vortex, Lightning, Diamond or None, so such a board is
			// rejected with null.
			if(maxColour > 5)
				return null;


			ret = new List<CrystalType>[6];

			for(i = 0; i < 6; i++)
				ret[i] = new List<CrystalType>();

			// Each column list is filled from row 0 to row 8.
			for(j = 0; j < 9; j++)
				for(i = 0; i < 6; i++)
					ret[i].Add(PuzzleDataToCrystalType(nodes[clusterData[i,j]].val));
			
			return ret;
		}

		private static CrystalType PuzzleDataToCrystalType(int data)
		{
			switch(data)
			{
			case 1: return CrystalType.Red;
			case 2: return CrystalType.Blue;
			case 3: return CrystalType.Purple;
			case 4: return CrystalType.Green;
			case 5: return CrystalType.Yellow;
			case 6: return CrystalType.Vortex;
			case 7: return CrystalType.Lightning;
			case 8: return CrystalType.Diamond;
			default: return CrystalType.None;
			}
		}

		/// <summary>
		/// Opens a gap of number cells at row height by moving the cells above it up, and drops any
		/// cell pushed past row 8. Inserting two cells of cluster C at row 1 into A,B turns the
		/// column into A,C,C,B.
		/// </summary>
		private void InsertBlocks(int column, int height, int number, int id)
		{
			if(number < 1)
				return;

			for(int i = 8-number; i >= height; i--)
				clusterData[column, i + number] = clusterData[column, i];
	   
			for(int i = 0; i < number; i++)
				clusterData[column,height+i] = id;
			
			columnHeight[column]+= number;
		}


		/// <summary>
		/// Each rejected attempt retries with the seed raised by 10000.
		/// </summary>
		public static List<CrystalType>[] GeneratePuzzle(int seed, int difficulty)
		{
			List<CrystalType>[] ret;

			do
			{
				ret = new PuzzleGenerator(seed, difficulty).Generate();
				seed += 10000;
			}while(ret == null);

			return ret;
		}
	}
}
