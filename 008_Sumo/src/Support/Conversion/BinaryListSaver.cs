using System;
using System.Collections.Generic;
using System.IO;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// This is a utility class helping to save and load lots of doubles in an efficient way to disk.
    /// The use is to save one list of doubles at a time in an incremental way. 
    /// Parameters must be passed in the right order2
    /// </summary>
    internal class BinaryListSaver : IDisposable
    {
        //The filestream opened or created through the constructor
        private FileStream _fs;

        //The count of parameters of the current list that was promised
        private int _count;

        //The current list index being saved
        private int _listIndex = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="directory">The directory to use</param>
        /// <param name="filename">The filename</param>
        public BinaryListSaver(string directory, string filename)
        {
            // FileMode.Create overwrites any existing file of the same name.
            this._fs = new FileStream(Path.Combine(directory, filename), FileMode.Create);
        }

        /// <summary>
        /// This writes an element in the current list
        /// </summary>
        /// <param name="d">The value of the element to write</param>
        public void WriteElement(double d)
        {
            // _count is the number of elements still owed to the current list; writing past it
            // throws before any bytes are written.
            if (this._count <= 0) throw new Exception("More elements saved than promised!");
            // Each element takes 8 bytes in the machine's byte order, and the loader reads it back
            // the same way.
            var data = BitConverter.GetBytes(d);
            this._fs.Write(data, 0, data.Length);
            this._count--;
        }

        /// <summary>
        /// This command declares a new list with the elements to be saved next
        /// </summary>
        /// <param name="d">The count of elements in the list that is about to be written</param>
        /// <returns>The list index of the list being saved</returns>
        public int WriteListSize(int d)
        {
            // A new list header can only be written once the previous list is complete; the first
            // call passes because _count starts at 0.
            if (this._count != 0) throw new Exception("Less elements saved than promised!");
            // The header is a 4-byte int count written directly before that list's elements, for
            // example 3 then 3 × 8 bytes, 28 bytes in all.
            var data = BitConverter.GetBytes(d);
            this._fs.Write(data, 0, data.Length);
            this._count = d;
            // _listIndex starts at -1, so the first list gets index 0.
            this._listIndex++;
            return this._listIndex;
        }

        /// <summary>
        /// This closes the filestream
        /// </summary>
        public void Dispose()
        {
            this._fs.Close();
            this._fs.Dispose();
        }
    }

    /// <summary>
    /// This is a utility class helping to save and load lots of doubles in an efficient way to disk
    /// </summary>
    internal static class BinaryListLoader
    {
        //This buffer is used to read the data from disk
        private static byte[] _buffer = new byte[1024];

        //We use this for looping
        private const int BuffElements = 128;

        /// <summary>
        /// This loads the binary list from disk
        /// </summary>
        /// <param name="directory">The directory where the file has been saved</param>
        /// <param name="filename">The filename to load</param>
        /// <returns>A list containing lists of doubles the same way it was saved</returns>
        public static List<List<double>> Load(string directory, string filename)
        {
            var ret = new List<List<double>>();
            using (var fs = new FileStream(Path.Combine(directory, filename), FileMode.Open))
            {
                // Each pass reads one list: a 4-byte count followed by count × 8 bytes of doubles,
                // until the end of the file.
                while (fs.Position < fs.Length)
                {
                    fs.Read(_buffer, 0, 4);
                    var count = BitConverter.ToInt32(_buffer, 0);
                    var lst = new List<double>(count);
                    ret.Add(lst);
                    while (count > 0)
                    {
                        // Data is read in chunks of at most 128 doubles so it always fits in the
                        // 1024-byte buffer; for example 300 elements are read as 128, 128 and 44.
                        var c = count > BuffElements ? BuffElements : count;
                        count -= c;
                        // The return value of Read is not checked, so a truncated file leaves old
                        // buffer contents in the result.
                        fs.Read(_buffer, 0, c * 8);

                        for (var i = 0; i < c; i++)
                            lst.Add(BitConverter.ToDouble(_buffer, i * 8));
                    }
                }
            }
            return ret;
        }
    }
}
