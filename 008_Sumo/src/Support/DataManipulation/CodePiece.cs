using System;

namespace Sumo.Support.DataManipulation
{
    class CodePiece
    {
        public string Symbol { get; set; }

        public String Unit { get; set; }

        /// <summary>
        /// True if Symbol is an array.
        /// </summary>
        public bool IsArray { get; set; }
    }
}
