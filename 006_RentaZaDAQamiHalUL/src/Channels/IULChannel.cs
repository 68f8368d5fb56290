using MelvaVik;
using RentaZa.DAQami.Hal.Channels;

namespace RentaZa.DAQami.Hal.UL.Channels
{
    /// <summary>
    /// A HAL channel that is also serializable through MelvaVik, adding a hook that pushes
    /// extra hardware settings to the device.
    /// </summary>
    public interface IULChannel : IHalChannel, IGalsarenSerializable
    {
        /// <summary>
        /// This method is used to make the device update additional hardware settings on channels
        /// which use them.
        /// </summary>
        void UpdateHardwareSettings();
    }
}
