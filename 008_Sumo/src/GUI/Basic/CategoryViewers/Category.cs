/*
 * Holds one category's entries, whether it is closed (it starts closed) and the Y position where
 * its items start when drawn.
 */
using System.Collections.Generic;

namespace Sumo.GUI.Basic.CategoryViewers
{
    internal class Category
    {
        public float YPos { get; set; }
        public List<ObjectSelectedEventArgs> Objects { get; private set; }
        public bool Closed { get; set; }
        public Category()
        {
            Objects = new List<ObjectSelectedEventArgs>();
            Closed = true;
        }
    } 
}
