/*
 * Groups a file path string, two FileInfo references, a ProcessCodeInfo and a selection flag, all
 * set once in the constructor and read-only outside the class.
 */
using System.IO;
using AlriBex.Support;

namespace Sumo.Logic.Projects {
    internal class CustomCodeFileInfo {
        public string File { get; private set; }
        public FileInfo Attached { get; private set; }
        public FileInfo Original { get; private set; }
        public ProcessCodeInfo ProcessCodeInfo { get; private set; }
        public bool Selected { get; private set; }

        /// <summary>
        /// Selected is true unless the caller passes false, and no argument is checked for null.
        /// </summary>
        public CustomCodeFileInfo(string file, FileInfo attached, FileInfo original, ProcessCodeInfo processCodeInfo, bool selected = true) {
            File = file;
            Attached = attached;
            Original = original;
            ProcessCodeInfo = processCodeInfo;
            Selected = selected;
        }
    }
}
