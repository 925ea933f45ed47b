/*
 * Holds a model's name, path, hash, load state and pH flag, and counts how many tests ran and how
 * many succeeded.
 */
namespace ModelChecker
{
    class Model
    {
        public string Name { get; set; }
        public bool pHModel { get; set; }
        public int TestCount { get; set; }
        public int SuccessCount { get; set; }
        public bool Loaded { get; set; }
        public string FullPath { get; set; }
        public string MD5 { get; set; }
    }
}
