namespace SumoOpc
{
    /// <summary>
    /// A simple error interface class.
    /// </summary>
    public interface IError
    {
        /// <summary>
        /// Returns an error message or the empty string if this object represents no error.
        /// </summary>
        /// <returns>Error message.</returns>
        string Error();
    }
}
