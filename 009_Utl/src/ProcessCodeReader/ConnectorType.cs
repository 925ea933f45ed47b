/*
 * Two connector directions; Input, the first, is the default value.
 */
namespace ProcessCodeReader
{
    public enum ConnectorType
    {
        Input,
        Output
    }
}
