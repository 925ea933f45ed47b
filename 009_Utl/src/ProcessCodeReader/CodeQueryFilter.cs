/*
 * Holds a filter as string-keyed properties; the four constants name expected keys, but any key
 * can be set.
 */
using System;
using System.Collections.Generic;
using Utl;

namespace ProcessCodeReader
{
    public sealed class CodeQueryFilter : IProvideSumoProperty<string>
    {
        public const string Type = "$type";
        public const string Info = "$info";
        public const string Name = "$name";
        public const string Advanced = "$adv";

        public IEnumerable<string> PropertyNames => properties.Keys;

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Setting an existing key overwrites its earlier value.
        /// </summary>
        public void SetProperty(string propertyName, string propertyValue) => properties[propertyName] = propertyValue;

        /// <summary>
        /// An unknown key returns null instead of throwing.
        /// </summary>
        public string GetProperty(string propertyName) => properties.TryGetValue(propertyName, out string pv) ? pv : null;
    }
}
