/*
 * Enumerates fill pattern choices: none, solid or the gray125 pattern.
 */
namespace XlRipper.Writer
{
    public enum PatternType
    {
        PT_none, PT_solid, PT_gray125
    }
}
