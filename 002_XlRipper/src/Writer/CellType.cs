/*
 * Enumerates the cell value kinds: empty, number, string or boolean.
 */
namespace XlRipper.Writer
{
    public enum CellType
    {
        Empty, Number, String, Boolean
    }
}
