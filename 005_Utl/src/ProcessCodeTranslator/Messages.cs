namespace ProcessCodeTranslator
{
    /// <summary>
    /// Texts of the translator's errors.
    /// </summary>
    internal static class Messages
    {
        internal static string LefthandsideError => "The symbol of a code line is empty.";

        internal static string RighthandsideError => "The expression of a code line is empty.";
    }
}
