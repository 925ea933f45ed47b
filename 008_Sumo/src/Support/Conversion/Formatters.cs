using System;
using System.Globalization;
using static Sumo.GSE;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// This class formats numbers
    /// </summary>
    internal class DecimalFormatter : IFormatter
    {
        //This is the main instance of this formatter. The static format method uses this
        private static DecimalFormatter _instance = new DecimalFormatter();

        //The member for the property Decimals
        private int _decimals;

        /// <summary>
        /// This is the lower limit below which the formatter will change to exponential format
        /// </summary>
        public double ExponentialMinLimit { get; set; }

        /// <summary>
        /// This is the upper limit above which the formatter will change to exponential format
        /// </summary>
        public double ExponentialMaxLimit { get; set; }

        /// <summary>
        /// The number of decimals to show in the formatted output
        /// </summary>
        public int Decimals
        {
            get { return this._decimals; }
            set
            {
                this._decimals = value;
                // Negative values are clamped to 0, so Decimals is never negative.
                if (this._decimals < 0) this._decimals = 0;
            }
        }

        /// <summary>
        /// Constructor with a settable number of decimals to use. The exponential limits will be fetched from the INI file
        /// </summary>
        /// <param name="decimals">The number of decimals</param>
        public DecimalFormatter(int decimals)
        {
            this.Decimals = decimals;
            this.ExponentialMaxLimit = GSE.Settings.INI.GetDouble("ValueFormatter_ExponentialHighLimit", 0);
            // A missing, zero, negative or NaN INI value falls back to 1e6.
            if (this.ExponentialMaxLimit <= 0 || double.IsNaN(this.ExponentialMaxLimit))
            {
                this.ExponentialMaxLimit = 1000000;
            }
            this.ExponentialMinLimit = GSE.Settings.INI.GetDouble("ValueFormatter_ExponentialLowLimit", 0);
            // A missing, zero, negative or NaN INI value falls back to this limit of roughly 1e-5.
            if (this.ExponentialMinLimit <= 0 || double.IsNaN(this.ExponentialMinLimit))
            {
                this.ExponentialMinLimit = 0.000009999999747378752;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DecimalFormatter()
        {
            this.Decimals = 3;
            this.ExponentialMaxLimit = 1000000;
            this.ExponentialMinLimit = 0.000009999999747378752;
        }

        /// <summary>
        /// This will format the value to a text based on the settings of the formatter
        /// </summary>
        /// <param name="value">The value to format</param>
        /// <returns>The formatted text</returns>
        public virtual string Format(double value)
        {
            // NaN is returned as "nan" before any other check.
            if (double.IsNaN(value)) return "nan";

            // Positive values at or below the negligible limit show a translated text instead of a
            // number; negative values never take this path.
            if (value <= DataManipulation.Constants.TableChart.NegligibleLimit && value > 0) return LanguageSupport.Instance().Translate("@TR_TABLEVIEW_NUMBER_NEGLIGIBLE");

            var format = "0.";
            if (value != 0)
            {
                // Values outside the limits use scientific notation with at least 2 decimals in
                // the mantissa, for example Decimals 3 gives "0.000E00".
                if (Math.Abs(value) < this.ExponentialMinLimit || Math.Abs(value) > this.ExponentialMaxLimit)
                {
                    format += "00";
                    for (var i = 2; i < Decimals; i++)
                    {
                        format += "0";
                    }
                    format += "E00";
                }
                else
                {
                    //0.1 has -1, 0.01 has -2, 12.3 had 1, 120.3 had 2
                    var unitaryexp = -(int)(Math.Floor(Math.Log10(Math.Abs(value))) - 1);
                    // Small values get more decimals so that significant digits stay visible: 0.01
                    // gives unitaryexp 3 and 12.3 gives 0, then both are raised to at least
                    // Decimals.
                    if (unitaryexp < Decimals)
                        unitaryexp = Decimals;
                    for (var i = 0; i < unitaryexp; i++)
                    {
                        format += "0";

                    }
                }

            }
            else
            {
                // Zero is shown with exactly Decimals places, for example Decimals 3 gives
                // "0.000".
                for (var i = 0; i < Decimals; i++)
                {
                    format += "0";
                }
            }

            // InvariantCulture always gives a dot as the decimal separator, whatever the user's
            // locale.
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a new instance of the formatter
        /// </summary>
        /// <returns>This instance</returns>
        public virtual IFormatter Clone()
        {
            return new DecimalFormatter { ExponentialMinLimit = this.ExponentialMinLimit, ExponentialMaxLimit = this.ExponentialMaxLimit, Decimals = this.Decimals };
        }

        /// <summary>
        /// This formats a number without creating a new formatter instance
        /// </summary>
        /// <param name="value">The number to format</param>
        /// <param name="decimals">The number of decimals to use</param>
        /// <returns>The formatted text</returns>
        public static string Format(double value, int decimals)
        {
            // This changes Decimals on the shared instance, so concurrent calls with different
            // decimals can affect each other.
            _instance.Decimals = decimals;
            return _instance.Format(value);
        }
    }

    /// <summary>
    /// This formatter does not really format anything
    /// </summary>
    internal class EmptyFormatter : IFormatter
    {
        public int Decimals { get; set; }
        public string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public IFormatter Clone()
        {
            return new EmptyFormatter();
        }
    }

    /// <summary>
    /// This formats numbers using a base decimal number and extra decimals based on the minimum and the maximum of the value to format
    /// </summary>
    internal class IntervalFormatter : DecimalFormatter
    {
        //backing field for maximum
        private double _max = 100d;

        //backing field for minimum
        private double _min;

        //cached extra decimals
        private int _extradec;

        /// <summary>
        /// The minimum of the interval
        /// </summary>
        public double Minimum
        {
            get { return this._min; }
            set
            {
                this._min = value;
                this.CalcExtradec();
            }
        }

        /// <summary>
        /// The maximum of the interval
        /// </summary>
        public double Maximum
        {
            get { return this._max; }
            set
            {
                this._max = value;
                this.CalcExtradec();
            }
        }

        /// <summary>
        /// This calculates the extra decimals to use
        /// </summary>
        private void CalcExtradec()
        {
            // The zero set here is overwritten by the next line; when min equals max, Log10(0) is
            // -Infinity and the cast result is not defined.
            if (this._min == this._max)
            {
                this._extradec = 0;
            }

            // Each decade that the range is narrower adds two decimals: a range of 0.05 gives
            // Floor(Log10) = -2, so 4 extra decimals; a range of 500 gives -4.
            this._extradec = -2 * (int)Math.Floor(Math.Log10(Math.Abs(this._max - this._min)));
        }

        /// <summary>
        /// Returns a clone of the formatter
        /// </summary>
        /// <returns>The clone</returns>
        public override IFormatter Clone()
        {
            // Minimum and Maximum are set through their properties, so the clone recalculates its
            // own extra decimals.
            return new IntervalFormatter { Decimals = Decimals, Minimum = this.Minimum, Maximum = this.Maximum };
        }

        /// <summary>
        /// This formats the value so it gets more decimals based on the expected value range determined by min/max
        /// </summary>
        /// <param name="value">The value to format</param>
        /// <returns>The formatted text</returns>
        public override string Format(double value)
        {
            if (double.IsNaN(value)) return "nan";

            if (value <= DataManipulation.Constants.TableChart.NegligibleLimit && value > 0) return LanguageSupport.Instance().Translate("@TR_TABLEVIEW_NUMBER_NEGLIGIBLE");

            var format = "0.";
            if (value != 0)
            {
                if (Math.Abs(value) < ExponentialMinLimit || Math.Abs(value) > ExponentialMaxLimit)
                {
                    // In exponential form the mantissa gets Max(2, Decimals) places and the extra
                    // decimals from the range are ignored.
                    for (var i = Math.Max(2, Decimals); i > 0; i--)
                        format += "0";
                    format += "E00";
                }
                else
                {
                    //0.1 has -1, 0.01 has -2, 12.3 had 1, 120.3 had 2
                    var unitaryexp = -(int)(Math.Floor(Math.Log10(Math.Abs(value))) - 1);
                    // The smallest number of places is Decimals plus the extra decimals from the
                    // range width.
                    if (unitaryexp < this._extradec + Decimals)
                        unitaryexp = this._extradec + Decimals;
                    for (var i = 0; i < unitaryexp; i++)
                        format += "0";
                }
            }
            else
            {
                for (var i = 0; i < Decimals; i++)
                    format += "0";
            }

            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
