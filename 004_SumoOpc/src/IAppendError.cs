namespace SumoOpc
{
    /// <summary>
    /// A special interface that allows errors to be appended into an error struct in DynamicLinkLibrary.
    /// </summary>
    public interface IAppendError
    {
        /// <summary>
        /// Provides a way to append an error message if the recipient understands how, in spite of the additional
        /// complexity this is likely to introduce.
        /// </summary>
        /// <returns>True if successful.</returns>
        bool Append(IError err);
    }
}
