namespace XlRipper.Writer
{
    public enum LineStyle
    {
        LS_thin, LS_dashed, LS_dotted, LS_dashDot, LS_dashDotDot, LS_medium, LS_mediumDashed,
        LS_mediumDashDot, LS_mediumDashDotDot, LS_hair, LS_double, LS_slantDashDot, LS_thick,
    }
}
