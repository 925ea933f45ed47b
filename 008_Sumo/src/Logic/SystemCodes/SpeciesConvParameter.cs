/*
 * Plain holder for one species conversion row: symbol, name, ASCII form, unit and rule, all filled
 * in by SpeciesConvCollection.
 */
namespace Sumo.Logic.SystemCodes
{
	class SpeciesConvParameter
	{
		public string Symbol { get; set; }
		public string Name { get; set; }
		public string ASCII { get; set; }
		public string Unit { get; set; }
		public string Rule { get; set; }

		public SpeciesConvParameter()
		{
		}

	}
}
