/*
 * Three named expansion outcomes; None, the first, is the default value.
 */
namespace ProcessCodeLexer
{
    public enum ExpansionStatus
    {
        None,
        NotFound,
        Expanded
    }
}
