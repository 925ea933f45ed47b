using System;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     A basic error class
    /// </summary>
    internal class BasicError : IComparable
    {
        /// <summary>
        ///     Gets the type of the error.
        /// </summary>
        /// <value> The type of the error. </value>
        public BasicErrorTypes ErrorType { get; private set; }

        /// <summary>
        ///     Gets the error message.
        /// </summary>
        /// <value> The error message. </value>
        public string ErrorMessage { get; private set; }

        /// <summary>
        ///     Gets the suggestion message.
        /// </summary>
        /// <value> The suggestion message. </value>
        public string SuggestionMessage { get; private set; }

        /// <summary>
        ///     Gets the priority.
        /// </summary>
        /// <value> The priority. </value>
        public int Priority { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BasicError" /> class.
        /// </summary>
        /// <param name="errorType"> Type of the error. </param>
        /// <param name="errorMessage"> The error message. </param>
        /// <param name="suggestionMessage"> The suggestion message. </param>
        /// <param name="priority"> The priority. </param>
        public BasicError(BasicErrorTypes errorType, string errorMessage,
            string suggestionMessage, int priority)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
            SuggestionMessage = suggestionMessage;
            Priority = priority;
        }

        public int CompareTo(object obj)
        {
            BasicError otherError = obj as BasicError;
            // Anything that is not a BasicError, null included, ranks equal to this error instead
            // of throwing.
            if (otherError == null) { return 0; }

            // The operands are reversed (other against this), so sorting puts the larger error
            // type first and, on a tie, the larger priority first. Example: same type, priorities
            // 3 and 1, gives 3 before 1.
            int errorTypeCompare = otherError.ErrorType.CompareTo(ErrorType);
            return errorTypeCompare != 0 ? errorTypeCompare : otherError.Priority.CompareTo(Priority);
        }
    }
}
