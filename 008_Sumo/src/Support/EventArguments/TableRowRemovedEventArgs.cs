/*
 * Carries the name and index of a row removed from a table.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class TableRowRemovedEventArgs : EventArgs
    {
        public TableRowRemovedEventArgs(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
    }
}
