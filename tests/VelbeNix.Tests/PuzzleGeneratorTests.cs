/*
 * Checks the puzzle generator on its own, outside the shared game collection. The first test runs
 * GeneratePuzzle on a worker task with a 20 second limit for several seeds and difficulties. It
 * checks the 6 by 9 shape and the colour range, then compares the result with a second run on the
 * same arguments. The second test builds a generator directly and reads its cluster map, cluster
 * count and cluster order. It then removes the clusters in reverse order from copied columns,
 * checking that each cluster is connected and that every neighbouring cell of another cluster has
 * a different colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace VelbeNix.Tests
{
	public class PuzzleGeneratorTests
	{
		[Fact]
		public void GeneratesAFullLayoutOfCrystalsTheSameForTheSameSeed ()
		{
			foreach (int seed in new[] { 1, 9, 104 })
				for (int difficulty = 0; difficulty <= 5; difficulty++) {
					Task<List<CrystalType>[]> first = Task.Run (() => PuzzleGenerator.GeneratePuzzle (seed, difficulty));
					// Wait returns false on timeout, so a generation that hangs fails with its
					// seed and difficulty instead of blocking the run.
					Assert.True (first.Wait (TimeSpan.FromSeconds (20)), "seed " + seed + ", difficulty " + difficulty);
					List<CrystalType>[] layout = first.Result;
					Assert.Equal (6, layout.Length);
					Assert.All (layout, row => Assert.Equal (9, row.Count));
					// Every cell must lie between Red and Yellow by enum value.
					Assert.All (layout.SelectMany (row => row), type => Assert.InRange (type, CrystalType.Red, CrystalType.Yellow));
					Assert.Equal (layout.SelectMany (row => row), PuzzleGenerator.GeneratePuzzle (seed, difficulty).SelectMany (row => row));
				}
		}

		/// <summary>
		/// Taking the clusters off in the reverse of the order they were put in, each is one piece
		/// and no cluster beside it has its colour, so each pops on its own.
		/// </summary>
		[Fact]
		public void TouchingClustersGetDifferentColours ()
		{
			for (int difficulty = 0; difficulty <= 5; difficulty++)
				foreach (int seed in new[] { 1, 2, 3, 4, 5 }) {
					PuzzleGenerator generator = new PuzzleGenerator (seed, difficulty);
					List<CrystalType>[] layout = generator.Generate ();
					// A null layout means this seed and difficulty gave no result; that case is
					// skipped, not failed.
					if (layout == null)
						continue;
					// Copies the cluster ids into lists indexed [row][column], as the colours are
					// on the next line. Cells can then be removed so that later entries shift
					// down, the same way crystals fall.
					List<int>[] ids = Enumerable.Range (0, 6).Select (r => Enumerable.Range (0, 9).Select (c => generator.clusterData [r, c]).ToList ()).ToArray ();
					List<CrystalType>[] colours = layout.Select (row => row.ToList ()).ToArray ();
					// Walks clusterOrder backwards from clusterNumber - 1 to 0, so the last
					// cluster placed is taken off first.
					for (int k = generator.clusterNumber - 1; k >= 0; k--) {
						int id = generator.clusterOrder [k];
						List<Tuple<int, int>> cells = new List<Tuple<int, int>> ();
						for (int r = 0; r < 6; r++)
							for (int c = 0; c < ids [r].Count; c++)
								if (ids [r] [c] == id)
									cells.Add (Tuple.Create (r, c));
						// A flood fill from the cluster's first cell through neighbours with the
						// same id; reached collects the cells connected to it.
						HashSet<Tuple<int, int>> reached = new HashSet<Tuple<int, int>> { cells [0] };
						Stack<Tuple<int, int>> todo = new Stack<Tuple<int, int>> (reached);
						while (todo.Count > 0) {
							Tuple<int, int> cell = todo.Pop ();
							foreach (Tuple<int, int> next in Beside (cell)) {
								// Bounds use each list's current length, because earlier removals
								// shorten the lists.
								if (next.Item1 < 0 || next.Item1 >= 6 || next.Item2 < 0 || next.Item2 >= ids [next.Item1].Count)
									continue;
								// A neighbour that belongs to another cluster must differ in
								// colour, so the two are not one same-coloured group.
								if (ids [next.Item1] [next.Item2] == id) {
									if (reached.Add (next))
										todo.Push (next);
								} else
									Assert.NotEqual (colours [cell.Item1] [cell.Item2], colours [next.Item1] [next.Item2]);
							}
						}
						// If the fill reached fewer cells than the cluster has, the cluster is in
						// more than one piece.
						Assert.Equal (cells.Count, reached.Count);
						// Removing cells by descending index keeps the indices still to be removed
						// valid. For example, removing index 2 before index 5 would shift the old
						// index 5 to 4.
						foreach (Tuple<int, int> cell in cells.OrderByDescending (cell => cell.Item2)) {
							ids [cell.Item1].RemoveAt (cell.Item2);
							colours [cell.Item1].RemoveAt (cell.Item2);
						}
					}
				}
		}

		/// <summary>
		/// Only the four orthogonal neighbours count as beside; diagonals do not.
		/// </summary>
		static Tuple<int, int>[] Beside (Tuple<int, int> cell)
		{
			return new[] {
				Tuple.Create (cell.Item1 + 1, cell.Item2), Tuple.Create (cell.Item1 - 1, cell.Item2),
				Tuple.Create (cell.Item1, cell.Item2 + 1), Tuple.Create (cell.Item1, cell.Item2 - 1),
			};
		}
	}
}
