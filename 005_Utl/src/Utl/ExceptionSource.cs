namespace Utl
{
    /// <summary>
    /// The part that raised a <see cref="GUIFriendlyException"/>.
    /// </summary>
    public enum ExceptionSource
    {
        ProcessCode,
        Sumo,
        CONVERTER
    }

    /// <summary>
    /// Keys of the data a <see cref="GUIFriendlyException"/> carries. The values are the slots of
    /// GetLangParams, so they start at File and stay below 20.
    /// </summary>
    public enum ExDataKey
    {
        File,
        FilePath,
        PATH,
        Sheet,
        Row,
        Code,
        Model,
        ProcessUnit,
        PropertyName,
        PropertyValue,
        Symbol,
        ExceptionMessage,
        PositionSymbol,
        SystemCodeFile,
        SystemCodeSheet,
        SystemCodeCodeColumn,
        SystemCodeValue
    }
}
