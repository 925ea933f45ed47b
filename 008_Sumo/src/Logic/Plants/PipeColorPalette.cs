/*
 * Holds static settings that map a numeric value onto a color between MinColor and MaxColor.
 * Initialize loads them from the INI settings, and it must run before any lookup and before a new
 * LiquidPipeStyle reads DefaultColor.
 */
using Sumo.Support.Conversion;
using System;
using System.Drawing;
using System.Text;

namespace Sumo.Logic.Plants
{
    internal class PipeColorPalette
    {
        public static Color MinColor;
        public static Color MaxColor;
        public static double MinValue;
        public static double MaxValue;
        public static bool LogScale = false;
        public static Color DefaultColor { get; set; }
        public static string PipeVar = "XTSS";

        public static Color GetColorFromXTSS(double value)
        {
            // The value is logged here because Initialize stores the bounds already logged, so
            // both sides compare on the same scale.
            if (LogScale)
            {
                value = Math.Log(value);
            }
            // Example: bounds 0 and 10 with a value of 2.5 give level 0.25, which is passed on as
            // 63. Levels at or outside 0 and 1 return the end colors.
            double level = (value - MinValue) / (MaxValue - MinValue);
            if (level <= 0)
            {
                return MinColor;
            }
            if (level >= 1)
            {
                return MaxColor;
            }
            return DConv.ColorBetween(MinColor, MaxColor, (int)(level * 255));
        }

        public static void Initialize()
        {
            DefaultColor = DConv.HexToColor(GSE.Settings.INI.GetString("PipeColor_DefaultColor", ""));
            MinColor = DConv.HexToColor(GSE.Settings.INI.GetString("PipeColor_MinColor", ""));
            MaxColor = DConv.HexToColor(GSE.Settings.INI.GetString("PipeColor_MaxColor", ""));
            MinValue = GSE.Settings.INI.GetDouble("PipeColor_MinValue", 0);
            MaxValue = GSE.Settings.INI.GetDouble("PipeColor_MaxValue", 0);
            LogScale = GSE.Settings.INI.GetString("PipeColor_Scale", "") == "Log";
            PipeVar = GSE.Settings.INI.GetString("PipeColor_Variable", "");
            if (LogScale)
            {
                MinValue = Math.Log(MinValue);
                MaxValue = Math.Log(MaxValue);
            }
        }
    }
}
