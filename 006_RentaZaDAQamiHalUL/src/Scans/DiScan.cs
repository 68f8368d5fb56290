using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using ULx;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.Scans
{
    /// <summary>
    /// This class provides digital scanning using a DI data flow controller
    /// </summary>
    internal class DiScan : InputScan
    {
        //-----------------------------------------------------------------------------------------
        // Public Methods
        //-----------------------------------------------------------------------------------------
        #region Public Methods

        public DiScan(ULDigitalChannelGroup channelGroup, TimedOperationManager softwareTimer, ScanManager scanManager, bool forceSoftwareTiming)
            : base(channelGroup, softwareTimer, GetActiveChannels(channelGroup), scanManager, forceSoftwareTiming)
        {
        }

        private static IEnumerable<IHalChannel> GetActiveChannels(ULDigitalChannelGroup channelGroup)
        {
            // A port is scanned only when it is active and has at least one channel set to input;
            // GetLowChan, GetHighChan and AddChannelsToController apply the same filter, so all
            // four must change together.
            return channelGroup.Ports.Where(port => port.IsActive && port.Any(channel => channel.Direction == IODirection.Input));
        }

        #endregion
//----------------------------------------------------------------------------------------
// Protected Properties
//----------------------------------------------------------------------------------------
#region Protected Properties

        protected override bool SupportsPrebufferring
        {
            get { return true; }
        }

        /// <summary>
        /// Ports are added one at a time, so the active input ports may have gaps between their
        /// channel numbers.
        /// </summary>
        protected override bool RequiresContiguousChannels
        {
            get { return false; }
        }

        #endregion

      
//----------------------------------------------------------------------------------------
// Protected Methods
//----------------------------------------------------------------------------------------
#region Protected Methods

        /// <summary>
        /// Get the next set of scan data
        /// </summary>
        /// <param name="countToGet">The number of data points to return</param>
        /// <param name="controller">The MccDaqController</param>
        /// <param name="bufferOverrun">True indicates an overrun has occurred</param>
        /// <returns>Raw double array of data</returns>
        protected override double[][] GetNextScanBlock(int countToGet, ULx.GalsarenDaqController controller, out bool bufferOverrun)
        {
            bufferOverrun = false;

            // Create a temporary buffer into which the data will be read
            uint[,] tmp = new uint[controller.ChannelInfoList.Count,countToGet];

            // Get the next block of data from the device.
            controller.GetNextScanBlock((Array)tmp, countToGet, ref bufferOverrun);
           
            // Copy the data into a jagged array
            double[][] data = new double[controller.ChannelInfoList.Count][];
            // The column count is fixed when the buffer is created, so every row holds exactly
            // countToGet values even if the device wrote fewer.
            int scanCount = tmp.GetLength(1);
            for (int i = 0; i < controller.ChannelInfoList.Count; i++)
            {
                data[i] = new double[scanCount];
                for (int j = 0; j < scanCount; j++)
                {
                    // Each raw port value is widened from uint to double without scaling; for
                    // example, a port value of 255 becomes 255.0.
                    data[i][j] = (double)tmp[i, j];
                }
            }

            return data;
        }
          
        protected override double GetMinHWRate()
        {
            return Device.Caps.Di.MinHardwarePacedScanRate;
        }

        /// <summary>
        /// Get the ULDigitalChannelGroup that is of interest
        /// </summary>
        private ULDigitalChannelGroup DiChannelGroup
        {
            get { return ChannelGroup as ULDigitalChannelGroup; }
        }
        
        /// <summary>
        /// Obtain a single set of values from the board.
        /// </summary>
        /// <param name="controller">The MccDaqController</param>
        /// <returns>The raw values from the buffer</returns>
        protected override double[] GetSingleIO(GalsarenDaqController controller)
        {
            uint[] tmp = new uint[controller.ChannelInfoList.Count];
            // Get the data from the device.
            bool timedOut;
            // Waits up to 5000 for one reading and turns a timeout into a TimeoutException before
            // checking for errors.
            controller.SingleIO(tmp, 5000, out timedOut);
            if (timedOut)
            {
                throw new TimeoutException();
            }
            CheckError(controller, true);

            // Copy the data into the result
            double[] data = new double[tmp.Length];
            for (int i = 0; i < tmp.Length; i++)
            {
                data[i] = (double) tmp[i];
            }

            return data;
        }

        /// <summary>
        /// Create the daq controller and set any initial options
        /// This allows individual DataFlow Types the flexibility to setup their own DaqController types
        /// As well as options, such as PacerOverRide and SoftwarePacingMode
        /// </summary>
        /// <returns></returns>
        protected override GalsarenDaqController CreateController()
        {
            ULx.GalsarenDaqController controller;
            // The controller is built inside a lock on the shared DaqDevInfoApi instance, so only
            // one thread can construct one at a time.
            lock (DaqDevInfoApi.Instance) //This lock is here because otherwise exception can occur
            {
               controller = new DiDaqController(Device.BoardNum);
            }
            controller.SoftwarePacingMode = SoftwarePacingMode.None;
            controller.TriggerMode = TriggerMode.None;

            // Force the pacer override for this product
            if (Device.DeviceInfo.ProductId == 45)//Don't changes this to DaqDevInfoApi.Instance.GetProductId(). Sometimes, DaqDevInfoApi is not yet Initialized.
            {
                controller.PacerOverride = true;
            }
            return controller;
        }

        #region Channel Range

        protected override int GetLowChan(HalChannelGroup channelGroup)
        {
            // First and Last throw when no port passes the filter, so this needs at least one
            // active port with an input channel.
            return ((ULDigitalChannelGroup)channelGroup).Ports.First(port => port.IsActive && port.Any(channel => channel.Direction == IODirection.Input)).ChannelNumber;
        }

        protected override int GetHighChan(HalChannelGroup channelGroup)
        {
            return ((ULDigitalChannelGroup)channelGroup).Ports.Last(port => port.IsActive && port.Any(channel => channel.Direction == IODirection.Input)).ChannelNumber;
        }

        #endregion

        private ChannelInfo CreateMccDaqChannelInfo(ULDigitalPort port)
        {
            var halInfo = port.InputChannelInfo;

            return new ChannelInfo
            {
                Name = halInfo.Name,
                Channel = halInfo.Code,
                DeviceID = Device.BoardNum,
                GroupNumber = 0,
                Mask = (int)halInfo.Mask,
                Scale = 1,
                Valid = true,
                Type = ResourceType.DI_PORT
            };
        }

        /// <summary>
        /// Channels are added in port order, so the rows returned by GetNextScanBlock and
        /// GetSingleIO follow that same order of active input ports.
        /// </summary>
        protected override void AddChannelsToController(GalsarenDaqController controller, bool isSoftwarePaced)
        {
            foreach (var ioPort in DiChannelGroup.Ports)
            {
                if (ioPort.IsActive && ioPort.Any(channel => channel.Direction == IODirection.Input))
                {
                    var daqPort = CreateMccDaqChannelInfo((ULDigitalPort)ioPort);
                    controller.AddChannel(daqPort);
                    CheckError(controller, false);
                }
            }
            // ProcessChannels runs only after every port has been added, and each step is checked
            // for errors before the next one starts.
            controller.ProcessChannels();
            CheckError(controller, false);

            // Must call before setting start trigger. This sets up the appropriate method for
            // setting DIO ports. Not all DIO boards set ports in the same manner.
            controller.ResolveDIOMethod();
            CheckError(controller, false);
        }

        #endregion
    }
}
