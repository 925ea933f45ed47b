using System.Collections.Generic;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     The basic project error manager
    /// </summary>
    internal class BasicProjectErrorManager
    {
        /// <summary>
        /// Errors are kept in insertion order, with no sorting and no duplicate check. ErrorsList
        /// hands out this same list, so changes made by callers show up here.
        /// </summary>
        private List<BasicError> _errorsList = new List<BasicError>();

        /// <summary>
        ///     Gets the errors list.
        /// </summary>
        /// <value> The errors list. </value>
        public List<BasicError> ErrorsList { get { return _errorsList; } }

        /// <summary>
        ///     Adds the error.
        /// </summary>
        /// <param name="type"> The type. </param>
        /// <param name="error"> The error. </param>
        /// <param name="suggestion"> The suggestion. </param>
        /// <param name="priority"> The priority. </param>
        public void AddError(BasicErrorTypes type, string error,
            string suggestion, int priority = 0)
        {
            // Priority is 0 when the caller leaves it out.
            _errorsList.Add(new BasicError(type, error, suggestion, priority));
        }

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        public void Clear()
        {
            _errorsList.Clear();
        }
    }
}
