// Stand-in for National Instruments Measurement Studio's NationalInstruments.Controls.RangeAdjuster
// (only the members this program calls): how a graph axis adapts its range to the data shown.
namespace NationalInstruments.Controls
{
    public sealed class RangeAdjuster
    {
        /// <summary>The axis range is widened or narrowed to fit the data, with some margin.</summary>
        public static readonly RangeAdjuster FitLoosely = new RangeAdjuster("FitLoosely");

        /// <summary>The axis range is left as set.</summary>
        public static readonly RangeAdjuster None = new RangeAdjuster("None");

        private readonly string _name;

        private RangeAdjuster(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
