using System.Collections.Generic;

namespace Utl
{
    public interface IClone<T>
    {
        T Clone();
    }

    /// <summary>
    /// A bag of named properties, such as a code line or a query filter.
    /// </summary>
    public interface IProvideSumoProperty<T>
    {
        IEnumerable<string> PropertyNames { get; }

        void SetProperty(string propertyName, T propertyValue);

        T GetProperty(string propertyName);
    }
}
