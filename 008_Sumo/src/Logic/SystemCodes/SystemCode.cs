/*
 * Gathers the parts of the system code that SystemCodeParser.Parse fills in: units, model options,
 * species conversions, constants, settings, the human-to-ASCII map and the MD5 sums of the files
 * read. Only MD5Check is created here. The other properties stay null until they are assigned.
 */
using System.Collections.Generic;

using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using ProcessCodeReader;
using Utl;

namespace Sumo.Logic.SystemCodes
{
	class SystemCode
	{
		public IUnitConverter UnitConverter { get; set; }
		public ModelOptionTableCollection ModelOptions { get; set; }
		public SpeciesConvCollection SpeciesConv { get; set; }
		public ParameterCollection Constants { get; set; }
		public ParameterCollection Settings { get; set; }
		public Dictionary<string, string> SumoConv { get; set; }
		public HashSet<string> MD5Check { get; private set; } = new HashSet<string>();
	}
}
