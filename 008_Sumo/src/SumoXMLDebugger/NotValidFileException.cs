/*
 * Exception type for a model file that cannot be loaded.
 */
using System;

namespace SumoXMLDebugger
{
    [Serializable]
    class NotValidFileException : Exception
    {
        public NotValidFileException(string msg) : base(msg)
        {

        }
    }

}
