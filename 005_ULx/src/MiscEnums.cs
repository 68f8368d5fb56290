namespace ULx
{
   /// <summary>How a software-paced controller hands its readings to the caller.</summary>
   public enum SoftwarePacingMode
   {
      None = 0,
      Normal = 1,
      Buffered = 2,
      NonBuffered = 3
   }

   public enum AnalogMeasurementType
   {
      Voltage = 0,
      BipolarVoltage = 1,
      Current = 2,
      Temperature = 3
   }

   /// <summary>Temperature scale of a channel.</summary>
   public enum TIUnits
   {
      CELSIUS = 0,
      NOSCALE = 4
   }

   /// <summary>Whether an output run is continuous or a finite number of samples.</summary>
   public enum SampleMode
   {
      Continuous = 0,
      Finite = 1
   }

   /// <summary>Step size of Utility.SmartAdjust; the value is the number of decades below the value.</summary>
   public enum AdjustLevel
   {
      Coarse = 0,
      Medium = 1,
      Fine = 2
   }

   /// <summary>Direction of Utility.SmartAdjust; the value is the sign of the step.</summary>
   public enum AdjustDirection
   {
      Up = 1,
      Down = -1
   }

   public enum Direction
   {
      Increment = 0,
      Decrement = 1
   }
}
