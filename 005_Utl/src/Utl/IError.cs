namespace Utl
{
    /// <summary>
    /// An error that can report itself as text.
    /// </summary>
    public interface IError
    {
        string Error();
    }

    /// <summary>
    /// An error that can chain further errors behind it.
    /// </summary>
    public interface IErrorAppender
    {
        bool Append(IError err);
    }

    /// <summary>
    /// A pool of pre-allocated errors; Size counts the ones in use. See <see cref="ErrorCacheApi"/>.
    /// </summary>
    public struct ErrorCache
    {
        public IError[] Pool;
        public int Size;
    }
}
