/*
 * Reads one process-unit remapping entry from a SumoCode record: the legacy unit symbol, the
 * replacement unit name, a message, and a semicolon-separated attribute list that becomes
 * name-to-flag pairs.
 */
using System;
using System.Collections.Generic;

using Sumo.Logic.Projects;
using Sumo.Support.Conversion;

using ProcessCodeReader;

namespace Sumo.Plugins.PUConverter
{
    class PUCompatibility
    {
        public string FromUnit { get; private set; }
        public string ToUnit { get; private set; }
        public string Message { get; private set; }
        public Dictionary<string, bool> Attributes { get; private set; } = new Dictionary<string, bool>();

        public PUCompatibility(SumoCode sc)
        {
            ToUnit = sc.GetProperty("New unit name");
            FromUnit = sc.GetProperty("Symbol");
            Message = sc.GetProperty("Message");

            var attrs = sc.GetProperty("Attributes").Split(';');
            foreach (string attr in attrs)
            {
                var key = attr.Trim();
                var val = true;
                // A "Non-" prefix sets the flag to false and is removed, so "Non-Volumeless" gives
                // Volumeless=false; names without the prefix get true.
                if (key.StartsWith("Non-"))
                {
                    val = false;
                    key = key.Substring(4);
                }
                // If a name repeats, the last occurrence's value wins.
                Attributes[key] = val;
            }

        }


    }
}
