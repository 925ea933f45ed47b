/*
 * Named input or output port of a process unit, with a phase.
 */
namespace ModelChecker
{
    class Port
    {
        public string Name { get; set; }
        public bool Input { get; set; }
        public string Phase { get; set; }
        public ProcUnit Owner { get; set; }
    }
}
