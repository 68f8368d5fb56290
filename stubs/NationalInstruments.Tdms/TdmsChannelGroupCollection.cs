// Stand-in for the channel group collection of National Instruments Measurement Studio's TDMS
// library (only the members this program calls): the groups of a file, in the order they were added.
namespace NationalInstruments.Tdms
{
    public class TdmsChannelGroupCollection : TdmsNamedCollection<TdmsChannelGroup>
    {
        internal TdmsChannelGroupCollection() : base(group => group.Name)
        {
        }
    }
}
