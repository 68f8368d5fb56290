/*
 * Shared base for counter measurement settings: starting edge, gate inversion, selected units, and
 * a custom slope, intercept and label. A new instance receives its device in the constructor and
 * picks defaults. A deserialized instance reads its values from saved data and only gets its
 * device later, through ParentNodeDeserializationComplete.
 */
using System;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.UL.Channels
{
	/// <summary>
	/// Abstract base for MeasurementSettings used with the CiChannel.
	/// </summary>
	public abstract class ULCiMeasurementSettings : IParentNodeDeserializationListener, IGalsarenSerializable
	{
		#region Properties

		// StartingEdge is used by all CiChannel MeasmtSettings
		public CounterStartEdgeDetection StartingEdge { get; set; }
		/// <summary>
		/// Read from the base constructor, so an override runs before the derived constructor body
		/// and cannot rely on state that body sets.
		/// </summary>
		public abstract IList<Units> SupportedUnits { get; }
		#endregion

		#region Constructor

		public ULCiMeasurementSettings( ULDevice device )
		{
			// All CiMeasurementSettings have an Edge
			Device = device;
			var caps = device.Caps;

			// Defaults for a new instance: falling edge, gate not inverted, and the first
			// supported unit if there is one.
			StartingEdge = CounterStartEdgeDetection.Falling;
			GateInvert = false;

			if (SupportedUnits.Count > 0)
				SelectedUnits = SupportedUnits[0];
		}

		public ULCiMeasurementSettings(DeserializationResult properties)
		{
			StartingEdge = properties.GetValue<CounterStartEdgeDetection>(SerializerKeys.StartingEdge);
			GateInvert = properties.GetValue<Boolean>(SerializerKeys.GateInvert);
			SelectedUnits = properties.GetValue<Units>(SerializerKeys.SelectedUnits);
			// Missing slope and intercept default to 1.0 and 0.0, the identity mapping that
			// ULCiChannel treats as no scaling.
			CustomSlope = properties.TryGetValue(SerializerKeys.CustomSlope, 1.0);
			CustomIntercept = properties.TryGetValue(SerializerKeys.CustomIntercept, 0.0);
			CustomUnitsLabel = properties.TryGetValue<String>(SerializerKeys.CustomUnitsLabel);
		}

		#endregion
		#region Implementation of IGalsarenSerializable

		private static class SerializerKeys
		{
			public const string StartingEdge     = "StartingEdge";
			public const string SelectedUnits    = "SelectedUnits";
			public const string GateInvert       = "GateInvert";
			public const string CustomSlope      = "CustomSlope";
			public const string CustomIntercept  = "CustomIntercept";
			public const string CustomUnitsLabel = "CustomUnitsLabel";
		}


		public virtual IDictionary<String, Object> GetSerializableProperties()
		{
			return new Dictionary<String, Object>
			{
				{SerializerKeys.StartingEdge, StartingEdge},
				{SerializerKeys.SelectedUnits, SelectedUnits},
				{SerializerKeys.GateInvert, GateInvert},
				{SerializerKeys.CustomSlope, CustomSlope},
				{SerializerKeys.CustomIntercept, CustomIntercept},
				{SerializerKeys.CustomUnitsLabel, CustomUnitsLabel},
			};
		}
		#endregion

		#region Implementation of IParentNodeDeserializationListener

		/// <summary>
		/// Declares ULDevice as the parent type this object waits for during deserialization.
		/// </summary>
		private static readonly IList<Type> _parentNodeTypes = new[] {typeof (ULDevice)};

		/// <summary>
		/// When deserializing, our device is IGalsarenSerializable, and needs to be set here.
		/// </summary>
		public void ParentNodeDeserializationComplete( IGalsarenSerializable obj, Double fileVersion )
		{
			// Device stays unset after the deserialization constructor until this runs, so
			// SupportedEdgeDetections, which reads Device.Caps, cannot be used before then.
			if (obj is ULDevice)
				Device = (ULDevice) obj;
		}

		public IList<Type> DeserializerParentNodeTypes
		{
			get { return _parentNodeTypes; }
		}
		#endregion
		#region IBranchSerializable

		// Which edge (or edges)  should the counting start on.
		public IList<CounterStartEdgeDetection> SupportedEdgeDetections
		{
			get { return Device.Caps.Ci.SupportedCounterEdgeDetections; }
		}

		public Units SelectedUnits { get; set; }

		// Invert (or not) the gate signal.  This might be available regardless of whether or not the channel supports gating.
		public Boolean GateInvert { get; set; }
		public double CustomSlope {get; set;}
		public double CustomIntercept {get; set;}
		public string CustomUnitsLabel {get; set;}
		#endregion

		#region Properties

		protected ULDevice Device { get; private set; }
		#endregion
	}
}
