namespace ProcessCodeTranslator.Constants
{
    /// <summary>
    /// Properties the translator sets on code lines.
    /// </summary>
    public class Translation
    {
        /// <summary>
        /// Marks a parameter line that a later line of the same unit declares again.
        /// </summary>
        public const string OverwrittenParam = "$overwritten";

        /// <summary>
        /// The namespace of a plant-wide code table, which event sections are named after.
        /// </summary>
        public const string PlantwideNamespace = "$plantwideNs";
    }
}
