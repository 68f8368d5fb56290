using System;
using System.Collections.Generic;

namespace ULx
{
   /// <summary>
   /// Composite object the defines the attributes related to Start, Stop, and a Trigger Channel.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CompositeTriggerStartStopBase
   {
      // Protected Variables

      /// <summary>Defines the slope or edge direction required to pass the Threshold of the Analog Trigger.</summary>
      protected AnalogSWTriggerSense m_analogSWTriggerSense;

      /// <summary>Defines the pattern matching logic required to pass the Threshold of the Digital Pattern Trigger.</summary>
      protected DigitalPatternTriggerSense m_digitalPatternTriggerSense;

      /// <summary>Defines the comparator required to pass the Threshold of the Counter-Channel Trigger.</summary>
      protected CounterChannelTriggerSense m_counterChannelTriggerSense;

      /// <summary>Defines the level of the Analog or Counter-Channel Trigger</summary>
      protected double m_level;

      /// <summary>Defines the variance (in Counts) to allow for Digital Pattern Trigger threshold detection</summary>
      protected double m_variance;

      /// <summary>Defines the Analog or Counter Channel index of the trigger channel.</summary>
      protected int m_triggerChannel;

      /// <summary>The Analog or Counter Channel trigger device.</summary>
      protected string m_triggerChannelStr;

      // Internal Variables

      /// <summary>A reference to the parent DaqController instance.</summary>
      internal GalsarenDaqController m_daqController;


      // Constructors

      /// <summary>
      /// Default constructor.
      /// </summary>
      protected CompositeTriggerStartStopBase()
      {
      }


      /// <summary>
      /// Initializes a new instance of the CompositeTriggerStart class
      /// </summary>
      internal CompositeTriggerStartStopBase(GalsarenDaqController daqController)
      {
         // Every validating setter dereferences this reference, so instances built through the
         // protected default constructor throw on those setters until it is assigned.
         this.m_daqController = daqController;
      }


      // Public Properties

      /// <summary>
      /// The slope or edge direction required to pass the Threshold of the Analog Trigger.
      /// </summary>
      public AnalogSWTriggerSense AnalogSWTriggerSense
      {
         get { return m_analogSWTriggerSense; }
         set 
         {

            // A rejected value leaves the previous sense in place and only raises the controller's
            // error event; no exception reaches the caller.
            if (m_daqController.ValidateAnalogSWTriggerSense(this, value))
            {
               m_analogSWTriggerSense = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The pattern matching logic required to pass the Threshold of the Digital Pattern Trigger.
      /// </summary>
      public DigitalPatternTriggerSense DigitalPatternTriggerSense
      {
         get { return m_digitalPatternTriggerSense; }
         set
         {
            if (m_daqController.ValidateDigitalPatternTriggerSense(this, value))
            {
               m_digitalPatternTriggerSense = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The comparator required to pass the Threshold of the Counter-Channel Trigger.
      /// </summary>
      public CounterChannelTriggerSense CounterChannelTriggerSense
      {
         get { return m_counterChannelTriggerSense; }
         set 
         {

            if (m_daqController.ValidateCounterChannelTriggerSense(this, value))
            {
               m_counterChannelTriggerSense = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The level to trigger on.
      /// In Volts for Analog-SW, Digital-Pattern Value, or Counts for Counter.
      /// </summary>
      public virtual double Level
      {
         get { return this.m_level; }
         // The base setter discards the value on purpose; only the start and stop subclasses store
         // a level, after validating it against their own trigger type.
         set { }
      }


      /// <summary>
      /// The variance (in Counts) to allow for Digital Pattern Trigger threshold detection
      /// </summary>
      public double Variance
      {
         get { return this.m_variance; }
         set { m_variance = value; }
      }


      /// <summary>
      /// The analog or Counter Channel index of the trigger device.
      /// </summary>
      public virtual int TriggerChannel
      {
         get { return m_triggerChannel; }
         // The base setter discards the value; the subclasses override it to check the channel
         // against the controller's channel list for their trigger type.
         set { }
      }


      /// <summary>
      /// the analog or Counter Channel string representation of the trigger device.
      /// </summary>
      public string TriggerChannelStr
      {
         get { return m_triggerChannelStr; }
         set
         {
            // The raw string is stored before validation, so it keeps the new text even when the
            // parsed channel is rejected and TriggerChannel still holds the old index.
            m_triggerChannelStr = value;
            string trigger = m_triggerChannelStr;
            // Only the text after the first slash is kept, e.g. "Dev1/ai3" becomes "ai3". With no
            // slash IndexOf returns -1 and Remove(0, 0) leaves the string whole. A null value
            // throws here.
            int index = trigger.IndexOf("/");
            trigger = trigger.Remove(0, index + 1);

            int channel;
            if (!m_daqController.ValidateTriggerChannel(trigger, out channel))
            {
               m_daqController.RaiseErrorOccuredEvent();
               return;
            }

            // A name match in the channel list takes precedence over the number parsed by
            // ValidateTriggerChannel; the parsed number is used only when no entry has that name.
            for (int i = 0; i < m_daqController.ChannelInfoList.Count; i++)
            {
               if (m_daqController.ChannelInfoList[i].Name == trigger)
               {
                  // Assigning through the virtual property runs the subclass validation, so a
                  // channel not allowed for the current trigger type raises the error event and is
                  // not stored.
                  TriggerChannel = m_daqController.ChannelInfoList[i].Channel;
                  return;
               }
            }
            TriggerChannel = channel;
         }
      }

   }


   /// <summary>
   /// Composite object the defines the attributes related to Start, Pretrigger, and a Trigger Channel.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CompositeTriggerStart : CompositeTriggerStartStopBase
   {
      // Private Variables

      /// <summary>The Trigger Start device type.</summary>
      private CompositeStartTriggerType m_type;

      /// <summary>Defines the slope or edge direction required to pass the Threshold of the Analog Hardware Trigger.</summary>
      private AnalogHWTriggerSense m_analogHWTriggerSense;

      /// <summary>Defines the edge required to pass the Threshold of the External TTL Trigger.</summary>
      private ExtTTLTriggerSense m_extTTLTriggerSense;

      /// <summary>Defines the number of samples to be sampled and stored prior to the Trigger Threshold.</summary>
      private int m_pretriggerCount;



      // Constructors

      /// <summary>
      /// Default constructor.
      /// </summary>
      protected CompositeTriggerStart()
      {
      }


      /// <summary>
      /// Initializes a new instance of the CompositeTriggerStart class
      /// </summary>
      internal CompositeTriggerStart(GalsarenDaqController daqController)
         : base(daqController)
      {
         // Reset writes the fields directly, bypassing the validating setters, so defaults are set
         // without the controller approving them.
         Reset();
      }


      /// <summary>
      /// Resets the start trigger settings to their defaults.
      /// </summary>
      public void Reset()
      {
         m_type = CompositeStartTriggerType.None;

         m_analogHWTriggerSense = AnalogHWTriggerSense.AboveLevel;
         m_extTTLTriggerSense = ExtTTLTriggerSense.RisingEdge;
         m_analogSWTriggerSense = AnalogSWTriggerSense.AboveLevel;
         m_digitalPatternTriggerSense = DigitalPatternTriggerSense.AbovePattern;
         m_counterChannelTriggerSense = CounterChannelTriggerSense.AboveCount;

         m_level = 0;
         m_variance = 0;
         m_pretriggerCount = 0;
         // PretriggerCount and the trigger channel string are not touched by the base;
         // m_triggerChannelStr keeps its last value across a reset.
         m_triggerChannel = 0;
      }


      // Public Properties


      /// <summary>
      /// The Trigger Start device type.
      /// </summary>
      public CompositeStartTriggerType Type
      {
         get { return m_type; }
         set 
         {

            if (m_daqController.ValidateTriggerType(value))
            {
               m_type = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The analog or Counter Channel index of the trigger device.
      /// </summary>
      public override int TriggerChannel
      {
         get { return m_triggerChannel; }
         set 
         {

            // The check depends on m_type, so set Type before TriggerChannel; a channel accepted
            // under one type is not re-checked when Type changes later.
            if (m_daqController.IsStartTriggerChannelInChannelInfoList(m_type, value))
            {
               m_triggerChannel = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The level to trigger on.
      /// In Volts for Analog-SW, Digital-Pattern Value, or Counts for Counter.
      /// </summary>
      public override double Level
      {
         get { return this.m_level; }
         set
         {
            // Level validation depends on the current Type, so set Type first. When Type is None
            // or any other unlisted value the assignment is silently ignored and no error is
            // raised.
            if (m_type == CompositeStartTriggerType.AnalogHW
               || m_type == CompositeStartTriggerType.AnalogSW)
            {
               if (m_daqController.ValidateCompositeAnalogLevel(this, value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }

            else if (m_type == CompositeStartTriggerType.DigitalPattern)
            {
               // The value is truncated to int for validation, but the original double is what
               // gets stored, e.g. 3.7 is checked as 3 yet stored as 3.7.
               if (m_daqController.ValidateDigitalPatternTriggerLevel(this, (int)value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }

            else if (m_type == CompositeStartTriggerType.Counter)
            {
               if (m_daqController.ValidateCounterTriggerLevel(this, (int)value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }
         }
      }

      /// <summary>
      /// The slope or edge direction required to pass the Threshold of the Analog Hardware Trigger.
      /// </summary>
      public AnalogHWTriggerSense AnalogHWTriggerSense
      {
         get { return m_analogHWTriggerSense; }
         set
         {

            if (m_daqController.ValidateAnalogHWTriggerSense(value))
            {
               m_analogHWTriggerSense = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The edge required to pass the Threshold of the External TLL Trigger.
      /// </summary>
      public ExtTTLTriggerSense ExtTTLTriggerSense
      {
         get { return m_extTTLTriggerSense; }
         set
         {
            if (m_daqController.ValidateExtTTLTriggerSense(this, value))
            {
               m_extTTLTriggerSense = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The number of samples in the circular buffer to be sampled and stored prior to the trigger threshold.
      /// </summary>
      public int PretriggerCount
      {
         get { return this.m_pretriggerCount; }
         // No validation is done here: negative counts or counts larger than the buffer are
         // accepted as given.
         set { this.m_pretriggerCount = value; }
      }
   }
   /// <summary>
   /// Composite object the defines the attributes related to Stop, and a Trigger Channel.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CompositeTriggerStop : CompositeTriggerStartStopBase
   {

      // Private Variables

      /// <summary>The Trigger Stop device type.</summary>
      private CompositeStopTriggerType m_type;


      // Constructors

      /// <summary>
      /// Default constructor.
      /// </summary>
      protected CompositeTriggerStop() : base()
      {
      }


      /// <summary>
      /// Initializes a new instance of the CompositeTriggerStop class
      /// </summary>
      internal CompositeTriggerStop(GalsarenDaqController daqController)
         : base(daqController)
      {
         // The stop trigger has no hardware-analog or external TTL settings, so Reset only
         // restores the senses held in the base class.
         Reset();
      }


      // Public Methods

      /// <summary>
      /// Resets the stop trigger settings to their defaults.
      /// </summary>
      public void Reset()
      {
         this.m_type = CompositeStopTriggerType.None;

         this.m_analogSWTriggerSense = AnalogSWTriggerSense.AboveLevel;
         this.m_digitalPatternTriggerSense = DigitalPatternTriggerSense.AbovePattern;
         this.m_counterChannelTriggerSense = CounterChannelTriggerSense.AboveCount;

         this.m_level = 0;
         this.m_variance = 0;
         this.m_triggerChannel = 0;
      }



      // Public Properties

      /// <summary>
      /// The Trigger Stop device type.
      /// </summary>
      public CompositeStopTriggerType Type
      {
         get { return m_type; }
         set 
         {


            if (m_daqController.ValidateTriggerType(value))
            {
               m_type = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }

         }
      }


      /// <summary>
      /// The analog or Counter Channel index of the trigger device.
      /// </summary>
      public override int TriggerChannel
      {
         get { return m_triggerChannel; }
         set 
         {

            // Uses the stop-specific channel check with the stop Type, so set Type before the
            // channel.
            if (m_daqController.IsStopTriggerChannelInChannelInfoList(m_type, value))
            {
               m_triggerChannel = value;
            }
            else
            {
               m_daqController.RaiseErrorOccuredEvent();
            }
         }
      }


      /// <summary>
      /// The level to trigger on.
      /// In Volts for Analog-SW, Digital-Pattern Value, or Counts for Counter.
      /// </summary>
      public override double Level
      {
         get { return this.m_level; }
         set
         {
            // Unlike the start trigger there is no AnalogHW case; for any other type, including
            // None, the level is silently dropped.
            if (m_type == CompositeStopTriggerType.AnalogSW)
            {
               if (m_daqController.ValidateCompositeAnalogLevel(this, value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }
            else if (m_type == CompositeStopTriggerType.DigitalPattern)
            {
               if (m_daqController.ValidateDigitalPatternTriggerLevel(this, (int)value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }

            else if (m_type == CompositeStopTriggerType.Counter)
            {
               if (m_daqController.ValidateCounterTriggerLevel(this, (int)value))
               {
                  this.m_level = value;
               }
               else
               {
                  m_daqController.RaiseErrorOccuredEvent();
               }
            }
         }
      }


   }

}
