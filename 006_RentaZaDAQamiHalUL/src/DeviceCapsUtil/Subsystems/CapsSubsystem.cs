/*
 * Serves as a base for describing one capability area of a device. It pairs a product id with a
 * FunctionInfo record and exposes a few common limits drawn from that record. A subclass passes
 * either an existing FunctionInfo, a board number and function type to query the device, or a
 * DeserializationResult. Serialization stores the id and the whole FunctionInfo object under two
 * keys. The virtual members let subclasses replace device-reported limits with their own.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
using MelvaVik;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    public abstract class CapsSubsystem : IGalsarenSerializable
    {
        protected const double MIN_SOFTWARE_RATE = .001;

        private FunctionInfo _functionInfo;
        private UInt32 _pid;

        #region Constructors
        /// <summary>
        /// Keeps the passed FunctionInfo by reference, so several subsystems can share one record
        /// without querying the device again.
        /// </summary>
        public CapsSubsystem(UInt32 pid, FunctionInfo functionInfo)
        {
            _pid = pid;
            _functionInfo = functionInfo;
        }

        /// <summary>
        /// Queries the device through the FunctionInfo constructor, which takes the lock on the
        /// shared API instance.
        /// </summary>
        public CapsSubsystem(Int32 boardNum, UInt32 pid, FunctionType functionType)
        {
            _pid = pid;
            _functionInfo = new FunctionInfo(boardNum, functionType);
        }

        public CapsSubsystem(DeserializationResult properties)
        {
            _pid = properties.GetValue<UInt32>(SerializerKeys.ProductId);
            // Reads back the nested FunctionInfo object that GetSerializableProperties stored
            // under its key.
            _functionInfo = properties.GetValue<FunctionInfo>(SerializerKeys.FunctionInfo);
        }
        #endregion

        /// <summary>
        /// Virtual so subclasses can return their own dictionary. The two keys here must still be
        /// present for this class's deserializing constructor to succeed.
        /// </summary>
        public virtual IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                {SerializerKeys.ProductId, ProductId},
                {SerializerKeys.FunctionInfo, FunctionInfo}
            };
        }

        #region Properties

        private static class SerializerKeys
        {
            public const string ProductId = "ProductId";
            public const string FunctionInfo = "FunctionInfo";
        }

        protected UInt32 ProductId
        {
            get { return _pid; }
        }

        protected FunctionInfo FunctionInfo
        {
            get { return _functionInfo; }
        }

        public Int32 MaxCount
        {
            get
            {
                return FunctionInfo.MaxCount;
            }
        }

        public virtual Boolean IsPacerSupported
        {
            get { return FunctionInfo.PacerSupport; }
        }

        /// <summary>
        /// Gets the buffer size used for data transfer to and from the daq device.  Defined by the hardware.
        /// </summary>
        public Int32 PacketSize
        {
            get
            {
                return FunctionInfo.PacketSize;
            }
        }

        /// <summary>
        /// Widens the float from FunctionInfo to double; overrides may replace the device value.
        /// </summary>
        public virtual double MaxThroughput { get { return FunctionInfo.MaxThroughput; } }

        /// <summary>
        /// A fixed floor of 0.001 for software pacing, independent of the device's MinSWPacedRate.
        /// </summary>
        public double MinSoftwarePacedScanRate
        {
            get { return MIN_SOFTWARE_RATE; }
        }

        public virtual double MaxSoftwarePacedScanRate
        {
            get { return FunctionInfo.MaxSWPacedRate; }
        }

        public virtual double MaxHardwarePacedScanRate
        {
            get { return FunctionInfo.MaxHWPacedRate; }
        }

        public virtual double MinHardwarePacedScanRate
        {
            get { return FunctionInfo.MinHWPacedRate; }
        }

        public Boolean SimultSupport
        {
            get { return FunctionInfo.SimultSupport; }
        }

        #endregion

        /// <summary>
        /// Splits measurement codes into two unit kinds at 200. For example, 199 and any negative
        /// code give Volts, while 200 and anything above give MilliAmps.
        /// </summary>
        protected Units GetUnits(Int32 code)
        {
            if (code < 200)
            {
                return Units.Volts;
            }

            return Units.MilliAmps;
        }
    }
}
