/*
 * Group command that gathers the affected connectors, pipes and units of each name-manipulating
 * command added to it, so the whole group reports them as one command.
 */
using System.Collections.Generic;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	class NameManipulatingGroupCommand : GroupCommand, INameManipulatingCommand
	{
		/// <summary>
		/// HashSets drop duplicates, such as a connector shared by two pipes in the same group.
		/// </summary>
		private HashSet<Connector> _affectedconnectors = new HashSet<Connector>();
		private HashSet<Pipe> _affectedpipes = new HashSet<Pipe>();
		private HashSet<ProcUnit> _affectedunits = new HashSet<ProcUnit>();
		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

		public override void AddCommand(ICommand command)
		{
			// Other commands are still added to the group but add nothing to the affected sets.
			if (command is INameManipulatingCommand)
			{
				INameManipulatingCommand c = command as INameManipulatingCommand;
				foreach (Connector i in c.AffectedConnectors)
					_affectedconnectors.Add(i);
				foreach (Pipe p in c.AffectedPipes)
					_affectedpipes.Add(p);
				foreach (ProcUnit pu in c.AffectedUnits)
					_affectedunits.Add(pu);
			}
			base.AddCommand(command);
		}
	}
}
