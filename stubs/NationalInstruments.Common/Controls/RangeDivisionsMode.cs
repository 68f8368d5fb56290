// Stand-in for National Instruments Measurement Studio's NationalInstruments.Controls.RangeDivisionsMode
// (only the members this program calls): how many divisions (ticks/grid lines) an axis range gets.
namespace NationalInstruments.Controls
{
    public sealed class RangeDivisionsMode
    {
        private RangeDivisionsMode(int count)
        {
            Count = count;
        }

        /// <summary>The number of divisions of the range.</summary>
        public int Count { get; private set; }

        public static RangeDivisionsMode CreateCountMode(int count)
        {
            return new RangeDivisionsMode(count);
        }
    }
}
