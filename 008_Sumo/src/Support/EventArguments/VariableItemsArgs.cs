/*
 * Carries a list of variables and an optional suggested name, which is null when it is left out.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;

namespace Sumo.Support.EventArguments
{
    class VariableItemsArgs : EventArgs
    {
        public VariableItemsArgs(List<VariableItem> variables, string name = null)
        {
            Variables = variables;
            SuggestedName = name;
        }

        public List<VariableItem> Variables { get; private set; }

        public string SuggestedName { get; private set; }
    }
}
