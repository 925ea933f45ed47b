/*
 * Builds count sample points in a box so that each of the count equal steps in each dimension
 * holds one point. GeneratePoints turns the start values into steps. GenerateWithInit gives each
 * dimension a shuffled list of the other steps, and the start point fills the steps left out.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Logic.Optimization
{
	static class HyperCube
	{
		static Random Random = new Random();

		/// <summary>
		/// Fisher-Yates shuffle in place, drawing from the shared static Random.
		/// </summary>
		public static void Shuffle(List<int> lst_changed)
		{
			for (int i = 1; i < lst_changed.Count; i++)
			{
				// Pick random element to swap.
				int j = Random.Next(i + 1); // 0 ≤ j ≤ i
											// Swap.
				int tmp = lst_changed[i];
				lst_changed[i] = lst_changed[j];
				lst_changed[j] = tmp;
			}
		}

		public static List<List<int>> GenerateWithInit(List<int> init, int count)
		{
			List<List<int>> ret = new List<List<int>>();
			foreach (var i in init)
			{
				List<int> lst_changed = new List<int>(count);
				// These two loops list steps 0 to count-1 except i; an i outside that range
				// excludes nothing, giving count entries.
				for (int c = 0; c < i && c < count; ++c)
					lst_changed.Add(c);
				for (int c = Math.Max(i + 1, 0); c < count; ++c)
					lst_changed.Add(c);
				Shuffle(lst_changed);
				ret.Add(lst_changed);
			}
			return ret;
		}

		public static List<double[]> GeneratePoints(List<double> init, List<Bounds> bounds, int count)
		{
			List<double[]> ret = new List<double[]>();

			// Where does the search start from.
			List<int> indInit = new List<int>(init.Count);
			for (int i = 0; i < bounds.Count; ++i)
				indInit.Add(bounds[i].ValueToStep(init[i], count));

			// One shuffled list of steps per dimension.
			List<List<int>> lists = GenerateWithInit(indInit, count);

			int pointcount = lists[0].Count;
			for (int i = 0; i < pointcount; ++i)
			{
				double[] point = new double[init.Count];
				for (int d = 0; d < init.Count; ++d)
					point[d] = bounds[d].StepToValue(lists[d][i] + Random.NextDouble(), count);
				ret.Add(point);

			}
			// if there is space, add the starting point
			if (pointcount < count)
			{
				double[] point = new double[init.Count];
				for (int d = 0; d < init.Count; ++d)
					point[d] = init[d];
				ret.Add(point);
			}
			return ret;
		}
	}
}
