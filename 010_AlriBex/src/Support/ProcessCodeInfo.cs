/*
 * A plain record of one process-code folder: the INI key it came from (empty for the installed
 * one), its path, whether it is active, and its source.
 */
namespace AlriBex.Support
{
    public class ProcessCodeInfo
    {
        public string INIKey { get; set; }    
        public string Path { get; set; }
        public bool Active { get; set; }
        public ProcessCodeSource Source { get; set; } 

        public ProcessCodeInfo(string key, string path, bool active, ProcessCodeSource pcs)
        {
            INIKey = key;
            Path = path;
            Active = active;
            Source = pcs;
        }
    }
}
