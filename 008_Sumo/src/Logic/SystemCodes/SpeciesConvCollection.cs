/*
 * Turns each species sheet row into a SpeciesConvParameter with five copied properties and stores
 * it by symbol.
 */
using System.Collections.Generic;
using ProcessCodeReader;

namespace Sumo.Logic.SystemCodes
{
	class SpeciesConvCollection
	{
		public Dictionary<string, SpeciesConvParameter> Parameters { get; private set; }

		public SpeciesConvCollection( IList<SumoCode> lst)
		{
			Parameters = new Dictionary<string, SpeciesConvParameter>();
			foreach( SumoCode sc in lst)
			{
				SpeciesConvParameter scp = new SpeciesConvParameter();
				scp.Symbol = sc.GetProperty("Symbol");
				scp.ASCII = sc.GetProperty( "ASCII");
				scp.Name = sc.GetProperty( "Name");
				scp.Unit = sc.GetProperty( "Unit");
				scp.Rule = sc.GetProperty( "Rule");
				// For a duplicate symbol, the later row wins.
				Parameters[scp.Symbol] = scp;
			}
		}
	}
}
