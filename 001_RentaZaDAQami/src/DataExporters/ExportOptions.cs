/*
 * Holds the settings for a data export: numeric precision, relative or absolute time, an optional
 * time window, separator, decimal format and value quoting. All values are set once through the
 * constructors and are read-only outside the class. The shorter constructors chain into the full
 * one, so the defaults are applied in one place.
 */
namespace RentaZa.DAQami.DataExporters
{
    public class ExportOptions
    {
        /// <summary>
        /// Stores every argument as given; none are validated or adjusted.
        /// </summary>
        public ExportOptions(int precision, bool useRelativeTime, SeparatorType separator, DecimalFormat decimalFormat, bool doubleQuotesAroundValues, bool limitRange, double relativeStartTime, double relativeEndTime)
        {
            Precision = precision;
            UseRelativeTime = useRelativeTime;
            LimitRange = limitRange;
            RelativeStartTime = relativeStartTime;
            RelativeEndTime = relativeEndTime;
            Separator = separator;
            DecimalFormat = decimalFormat;
            DoubleQuotesAroundValues = doubleQuotesAroundValues;
        }

        /// <summary>
        /// Leaves out the window: LimitRange is false and the bounds run from negative to positive
        /// infinity, so any time falls inside them.
        /// </summary>
        public ExportOptions(int precision, bool useRelativeTime, SeparatorType separator, DecimalFormat decimalFormat, bool doubleQuotesAroundValues) :
            this(precision, useRelativeTime, separator, decimalFormat, doubleQuotesAroundValues, false, double.NegativeInfinity, double.PositiveInfinity)
        {

        }

        /// <summary>
        /// Defaults are precision 3, absolute time, separator and decimal format taken from the
        /// Windows setting, and quoted values.
        /// </summary>
        public ExportOptions()
            : this(3, false, SeparatorType.WindowsSetting, DecimalFormat.WindowsSetting, true)
        {
        }

        public bool UseRelativeTime
        {
            get;
            private set;
        }

        public int Precision
        {
            get;
            private set;
        }

        public bool LimitRange
        {
            get;
            private set;
        }

        /// <summary>
        /// The shorter constructors set this to negative infinity, so an unset window has no lower
        /// bound.
        /// </summary>
        public double RelativeStartTime
        {
            get;
            private set;
        }

        /// <summary>
        /// The shorter constructors set this to positive infinity, so an unset window has no upper
        /// bound.
        /// </summary>
        public double RelativeEndTime
        {
            get;
            private set;
        }

        // This property represents whether the values should have 
        // quotation marks (") around them when they are output to file.
        public bool DoubleQuotesAroundValues
        {
            get;
            private set;
        }

        public DecimalFormat DecimalFormat
        {
            get;
            private set;
        }

        public SeparatorType Separator
        {
            get;
            private set;
        }
    }
}
