/*
 * Parent contract that gives a StreamWriter and is told when a child is disposed.
 */
using System.IO;

namespace Sumo.Plugins.JSONExporter
{
    internal interface JSONParent
    {
        StreamWriter GetWriter();

        void ChildDisposed();
    }
}
