/*
 * Converts between values in the Min to Max range and positions among count equal steps.
 */
using System;

namespace Sumo.Logic.Optimization
{
	class Bounds
	{

		public double Min, Max;

		public Bounds(double min, double max)
		{
			Min = min;
			Max = max;
		}

		public double StepToValue(double step, int count)
		{
			return step * (Max - Min) / count + Min;
		}

		public int ValueToStep(double value, int count)
		{
			double stepSize = (Max - Min) / count;
			// With Min 0, Max 10 and count 5, value 7 gives step 3, and out-of-range values clamp
			// to step 0 or step 4.
			return HardBound(0, (int)Math.Floor((value - Min) / stepSize), count -1);
		}

		static int HardBound(int min, int val, int max)
		{
			if (val < min)
				return min;
			if (val > max)
				return max;
			return val;
		}
	}
}
