/*
 * Carries a build error message together with the BuildState it was reported in.
 */
using System;
using Sumo.Logic.Models;

namespace Sumo.Support.EventArguments
{
    class BuildErrorArgs : EventArgs
    {
        public BuildErrorArgs(string error, BuildState state)
		{
            Error = error;
            BuildState = state;
		}
		public BuildState BuildState { get; private set; }
        public string Error { get; private set; }
    }
}
