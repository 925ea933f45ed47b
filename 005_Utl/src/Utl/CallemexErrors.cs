using System;
using System.Collections.Generic;

namespace Utl
{
    /// <summary>
    /// The main error container.
    /// Errors are encapsulated in a CallemexError element.
    /// </summary>
    public class CallemexErrors : IError, IDisposable
    {
        /// <summary>
        /// List of all errors.
        /// </summary>
        private List<CallemexError> items;

        /// <summary>
        /// ErrorCache is a struct, so it is passed by ref to ErrorCacheApi to keep changes in this
        /// field.
        /// </summary>
        private ErrorCache Cache;

        /// <summary>
        /// Used mainly for debugging
        /// </summary>
        public IReadOnlyList<CallemexError> Items => this.items;

        public static CallemexErrors Combine(List<CallemexErrors> source)
        {
            var targetCallemexErrors = new CallemexErrors();

            int listSize = 0;
            int cacheSize = 0;

            // Sizes are summed first so that the pool and the list are each allocated once.
            foreach (var err in source)
            {
                cacheSize += err.Cache.Size;
                listSize += err.items?.Count ?? 0;
            }

            // The pool gets exactly the used size, so the next PrepareError on the result grows it
            // by PoolIncrement. Pooled instances are shared with the sources by reference, not
            // copied.
            targetCallemexErrors.Cache.Pool = new IError[cacheSize];
            targetCallemexErrors.items = new List<CallemexError>(listSize);

            foreach (var err in source)
            {
                for (var i = 0; i < err.Cache.Size; ++i)
                {
                    targetCallemexErrors.Cache.Pool[targetCallemexErrors.Cache.Size++] = err.Cache.Pool[i];
                }

                foreach (var item in err.items ?? new List<CallemexError>())
                {
                    targetCallemexErrors.items.Add(item);
                }
            }

            return targetCallemexErrors;
        }

        /// <summary>
        /// Registers an error.
        /// </summary>
        /// <param name="code">CallemexError code constant as described in CallemexError class.</param>
        /// <param name="args">0 to n arguments for the message template.</param>
        public CallemexError Add(int code, params object[] args)
        {
            // items stays null until the first Add. Dispose resets it, so the container can be
            // reused.
            if (this.items == null)
            {
                this.items = new List<CallemexError>();
            }

            var error = this.PrepareError(code, args);
            this.items.Add(error);

            return error;
        }

        /// <summary>
        /// Adds a new message to the message chain associated with the parent error.
        /// </summary>
        /// <param name="err">Required, the chain</param>
        /// <param name="code">CallemexError code constant as described in CallemexError class.</param>
        /// <param name="args">0 to n arguments for the message template.</param>
        public void AppendTo(CallemexError err, int code, params object[] args)
        {
            // The new error is reachable only through err's chain, not through Items.
            err.Append(this.PrepareError(code, args));
        }

        private CallemexError PrepareError(int code, params object[] args)
        {
            // This ensures a free pooled instance exists before Size moves past it. Instances are
            // reused by setting Code and MessageArgs instead of allocating new ones.
            ErrorCacheApi.Extend<CallemexError>(ref this.Cache);
            ++this.Cache.Size;
            var err = (CallemexError)this.Cache.Pool[this.Cache.Size - 1];

            err.Code = code;
            err.MessageArgs = args;

            return err;
        }

        /// <summary>
        /// Reports all the errors.
        /// </summary>
        public string Error()
        {
            var sb = SumoStringBuilderCache.Acquire(16);

            foreach (var err in this.items ?? new List<CallemexError>())
            {
                // Each item's text already ends with a newline, so AppendLine leaves a blank line
                // between items.
                sb.AppendLine(err.Error());
            }

            return SumoStringBuilderCache.GetStringAndRelease(sb);
        }

        /// <summary>
        /// Clears the container.
        /// </summary>
        public void Dispose()
        {
            this.Cache.Size = 0;
            this.Cache.Pool = null;
            this.items = null;
        }
    }
}
