using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// One code line: its cells keyed by column name, plus the "$" tags of its table. Two lines are
    /// equal when they hold the same properties with the same values.
    /// </summary>
    public sealed class SumoCode : IProvideSumoProperty<string>, IClone<SumoCode>, IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> properties;

        public SumoCode() : this(0)
        {
        }

        public SumoCode(int capacity)
        {
            properties = new Dictionary<string, string>(capacity);
        }

        public IEnumerable<string> PropertyNames => properties.Keys;

        public string GetProperty(string propertyName) => properties.TryGetValue(propertyName, out string pv) ? pv : null;

        public void SetProperty(string propertyName, string propertyValue) => properties[propertyName] = propertyValue;

        /// <summary>
        /// For collection initializers: new SumoCode { { "Symbol", "x" } }.
        /// </summary>
        public void Add(string propertyName, string propertyValue) => properties[propertyName] = propertyValue;

        public SumoCode Clone()
        {
            var copy = new SumoCode(properties.Count);

            foreach (var p in properties)
            {
                copy.properties[p.Key] = p.Value;
            }

            return copy;
        }

        public override bool Equals(object obj)
        {
            return obj is SumoCode other && other.properties.Count == properties.Count
                && properties.All(p => other.properties.TryGetValue(p.Key, out string v) && v == p.Value);
        }

        public override int GetHashCode() => properties.Aggregate(0, (h, p) => h ^ p.Key.GetHashCode() ^ (p.Value?.GetHashCode() ?? 0));

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
