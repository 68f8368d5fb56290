/*
 * Base class for output signals bound to a device and an output channel. Signals built normally
 * receive both in the constructor. Deserialized signals start with neither and receive them
 * through ParentNodeDeserializationComplete once a parent node of a listed type finishes loading.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.Scans;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.OutputSignals
{
    public abstract class OutputSignal : IOutputSignal, IParentNodeDeserializationListener
    {
        /// <summary>
        /// Parent node types whose completed deserialization is reported back to this signal.
        /// </summary>
        private static readonly Type[] _parentNodeTypes = new[] { typeof(IHalOutputChannel), typeof(ULDevice) };

        public OutputSignal(ULDevice device,IHalOutputChannel channel)
        {
            Channel = channel;
            Device = device;
        }

        public OutputSignal(DeserializationResult properties)
        {

        }

        public IList<Type> DeserializerParentNodeTypes
        {
            get { return _parentNodeTypes; }
        }

        public void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            if (obj is IHalOutputChannel)
            {
                Channel = (IHalOutputChannel)obj;
            }
            else if (obj is ULDevice)
            {
                Device = (ULDevice)obj;
            }
        }

        /// <summary>
        /// Starts with an empty handler, so OnSignalPropertyChanged never invokes a null delegate.
        /// </summary>
        public event EventHandler<SignalPropertyChangedEventArgs> SignalPropertyChanged = delegate { };


        public abstract void Reset();

        public virtual double MaxOutputScanRate { get;  set; }

        //Add to use when calling ao_scan
        public virtual ULDevice Device
        {
            get;
            protected set;
        }

        public virtual IHalOutputChannel Channel
        {
            get;
            protected set;
        }

        protected void OnSignalPropertyChanged()
        {
            SignalPropertyChanged(this, new SignalPropertyChangedEventArgs());
        }

        public abstract IDictionary<string, object> GetSerializableProperties();
    }
}
