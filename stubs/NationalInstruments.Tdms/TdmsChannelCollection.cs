// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsChannelCollection
// (only the members this program calls): the channels of a group, in the order they were added.
namespace NationalInstruments.Tdms
{
    public class TdmsChannelCollection : TdmsNamedCollection<TdmsChannel>
    {
        internal TdmsChannelCollection() : base(channel => channel.Name)
        {
        }
    }
}
