/*
 * Text builder contract that appends strings and takes a file name to include.
 */
namespace Sumo.Support.DataManipulation
{
    interface IStringBuilder
    {
        void Append(string str);
        void IncludeFile(string fileName);
    }
}
