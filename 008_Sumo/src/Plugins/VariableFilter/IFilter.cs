/*
 * Contract for filters that map a dictionary of named variables to another.
 */
using Sumo.Engine;
using System.Collections.Generic;

namespace Sumo.Plugins.VariableFilter
{
    interface IFilter
    {
        Dictionary<string, Variable> Execute(Dictionary<string, Variable> variables);
    }
}
