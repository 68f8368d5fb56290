/*
 * Runs one subsystem of one board through a shared life cycle: the constructor reads the board's
 * product id, capabilities and rate limits, AddChannel with a subclass check builds
 * channelInfoList, ProcessChannels fixes the count and channel span, and Start resets run state
 * before a subclass starts hardware or a software pacer. Software-paced runs use one background
 * thread that calls the subclass's ReadScan or WriteScan on a stopwatch schedule; input scans go
 * into a ring that GetNextScanBlock reads behind the writer, and output scans come from a small
 * queue that SetNextScanData fills. ErrorCode and Status carry the shared error state; Stop clears
 * TaskRunning and joins the threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace ULx
{
   /// <summary>
   /// Base of all controllers: one subsystem of one board. It keeps the channel list, the status
   /// and error state, the triggers, and runs the software pacers (input and output) that the
   /// subsystems share. Hardware-paced work is done by the subclasses.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class GalsarenDaqController
   {
      // Scans kept by a continuous software-paced input run.
      private const int SoftwareRingScans = 10000;
      // Output blocks that may wait in the software-paced output queue.
      private const int OutputQueueBlocks = 4;

      protected int deviceID;
      /// <summary>
      /// Product id of the board, or 0 when the driver knows no board at deviceID;
      /// AddCheckedChannel and OkToStart then refuse work.
      /// </summary>
      protected int deviceType;
      protected GalsarenDaq.FunctionType functionType;
      protected GalsarenDaq.FunctionInfo functionInfo;
      protected GalsarenDaq.FunctionInfo triggerInfo;
      /// <summary>
      /// Resource table of every board the driver knows; ValidateChannelType filters it by
      /// deviceID.
      /// </summary>
      protected GalsarenDaq.ResourceInfo[] resourceInfos;

      protected List<GalsarenDaq.ChannelInfo> channelInfoList = new List<GalsarenDaq.ChannelInfo>();
      protected GalsarenDaq.ChannelInfo channelInfo;
      /// <summary>
      /// Stays 0 until ProcessChannels runs; Start, SingleIO and the software loops size their
      /// scans by it, so channels added later are not used until ProcessChannels is called again.
      /// </summary>
      protected int channelCount;
      protected int firstChannel;
      protected int lastChannel;
      protected List<GalsarenDaq.GroupInfo> groupInfoList = new List<GalsarenDaq.GroupInfo>();
      protected int groupCount;
      /// <summary>
      /// One slot per channel number between firstChannel and lastChannel: the slot's own offset
      /// where a listed channel sits there, -1 in a gap.
      /// </summary>
      protected int[] indexArray = new int[0];

      protected float maxScanRate;
      protected float minScanRate;
      protected float scanRate;
      protected int daqScanRate;
      /// <summary>
      /// Count of values after which positions in the native scan buffer wrap; CheckOverrun divides
      /// it by the channel span to get scans.
      /// </summary>
      protected int totalCount;
      protected int options;
      protected int numberOfScans;
      /// <summary>
      /// Smallest ring, in scans, of a continuous software-paced input run.
      /// </summary>
      protected int nonPacedSampleSize = SoftwareRingScans;
      protected int preTriggerCount;
      protected bool pacerOverride;
      protected bool canUsePacer;
      protected bool usingPacer;
      protected bool externalClock;
      protected bool initialized;
      protected bool taskDone;
      protected bool m_finiteScan;
      protected bool scanPostSync;
      protected int currentCount;
      protected int currentIndex;
      protected int previousIndex = -1;
      protected int scanIndex;

      protected Stopwatch swPacerStopWatch = new Stopwatch();
      /// <summary>
      /// Seconds per Stopwatch tick, so ElapsedTicks * stopWatchResolution * 1000 is elapsed
      /// milliseconds.
      /// </summary>
      protected double stopWatchResolution = 1.0 / Stopwatch.Frequency;
      protected long previousSwPacerTicks;
      /// <summary>
      /// Milliseconds per scan of the software pacers, 1000 / rate: 10 ms at 100 scans per second.
      /// </summary>
      protected double swPacerTargetTime;
      protected int pacerThreadSleepTime = 1;
      protected bool pacerThreadSleepTimeOverride;
      protected Thread scanLoop;
      protected Thread scanPacer;
      protected Mutex m_swPacedDataMutex = new Mutex();
      protected SoftwarePacingMode m_softwarePacingMode = SoftwarePacingMode.Normal;
      protected int swPacedWriteIndex;
      protected int swPacedReadIndex;
      protected float[] dataBufferInXfer;
      protected long[] countValueInit;
      protected long[] countValueStore;
      protected bool scanLoopThreadAborted;

      protected double scanStartTime;
      protected double m_intervalTicks;
      protected decimal m_sampleScanTime;
      /// <summary>
      /// Seconds from DateTime's zero tick to a fixed reference day; subtracting it makes
      /// m_sampleScanTime count seconds from that day.
      /// </summary>
      protected decimal lvDateTimeSeconds = new DateTime(1904, 1, 1).Ticks / 10000000m;
      protected decimal m_lastScanTime;

      protected long[] m_virtualCount = new long[0];
      /// <summary>
      /// When above 0, the value at which virtual counts wrap; otherwise the limit comes from
      /// VirtualCounterSize.
      /// </summary>
      protected long m_maxVirtualCount;
      protected int[] m_currentULCount = new int[0];
      protected int[] m_previousULCount = new int[0];
      protected int[] previousULCount = new int[0];
      protected CounterMeasurement counterMeasurement;
      protected bool _supportsInternalHardwareMeasurements;
      protected double absoluteMinimumMeasurementTime = 0.001;
      protected double m_relativeMinimumMeasurementTime;
      protected EncoderAngleReference[] m_encoderAngleReference = new EncoderAngleReference[0];
      protected int[] m_previousEncoderCount = new int[0];
      protected int firstCounterIndex;

      protected BasicTrigger m_basicTrigger = new BasicTrigger();
      protected TriggerMode m_triggerMode = TriggerMode.None;

      protected UlSynchronizer ulSynchronizer = new UlSynchronizer();
      /// <summary>
      /// Native scan buffer that CopyFromULIntBuffer reads through its Handle.
      /// </summary>
      protected NativeBuffer memory = new NativeBuffer();
      protected bool synchronizeULCalls = true;
      protected TaskMutex taskMutex;
      protected float[] singleScanData;

      /// <summary>
      /// Written by Stop and by the loop threads and read in their loops and in the auto-status
      /// worker; volatile makes each thread see the latest value instead of a cached one.
      /// </summary>
      private volatile bool taskRunning;
      private int scanCount;
      private CompositeTrigger compositeTrigger;
      /// <summary>
      /// Keeps ReleaseResourcesForFiniteScan to one call per run; Start clears it.
      /// </summary>
      private bool finiteResourcesReleased;

      // Software-paced input ring (scan by scan, channel by channel).
      private double[] swInputRing;
      /// <summary>
      /// Ring length in scans; the ring holds the value of list position i of ring scan s at s *
      /// channelCount + i.
      /// </summary>
      private int swInputRingScans;

      // Software-paced output queue (scan by scan, channel by channel) and its state.
      private readonly Queue<double[]> swOutputQueue = new Queue<double[]>();
      /// <summary>
      /// Block most recently taken from the queue, repeated while Regenerate is on and the queue is
      /// empty.
      /// </summary>
      private double[] swOutputLastBlock;
      private int swOutputBlockScans;
      /// <summary>
      /// Set when the output loop finds no block to write; the next accepted SetNextScanData call
      /// reports it and clears it.
      /// </summary>
      private bool swOutputUnderRun;

      /// <summary>Raised when a setting is rejected; ErrorCode tells why.</summary>
      public event EventHandler ErrorOccured;

      public GalsarenDaqController(int deviceID, GalsarenDaq.FunctionType functionType)
      {
         this.deviceID = deviceID;
         this.functionType = functionType;
         Status = GalsarenDaq.Status.Idle;
         Regenerate = true;
         AutoStatus = false;
         VirtualCounterSize = VirtualCounterSize.SixteenBits;
         compositeTrigger = new CompositeTrigger(this);

         DaqDevInfoApi api = DaqDevInfoApi.Instance;
         resourceInfos = api.GetResources();
         deviceType = api.GetProductId(deviceID, false);
         // An unknown board stops construction here: functionInfo keeps all-zero fields, so
         // maxScanRate stays 0 and Start does not clamp the rate.
         if (deviceType == 0)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BoardNumberInvalid;
            Status = GalsarenDaq.Status.Error;
            return;
         }

         api.GetFunctionInfo(deviceID, functionType, ref functionInfo);
         // Trigger capabilities start as a copy of the subsystem's own capabilities.
         triggerInfo = functionInfo;
         canUsePacer = functionInfo.pacerSupport;
         // A subsystem with a hardware pacer takes its hardware-paced rate limits; one without
         // takes the software-paced limits.
         if (functionInfo.pacerSupport)
         {
            maxScanRate = functionInfo.maxHWPacedRate;
            minScanRate = functionInfo.minHWPacedRate;
         }
         else
         {
            maxScanRate = functionInfo.maxSWPacedRate;
            minScanRate = functionInfo.minSWPacedRate;
         }
      }

      // ---- public state ----

      public int DeviceID
      {
         get { return deviceID; }
      }

      /// <summary>The product id of the board.</summary>
      public int DeviceType
      {
         get { return deviceType; }
      }

      public int ErrorCode { get; set; }

      public string ErrorMessage
      {
         // Codes below DeviceNotDetected are driver codes and get the driver's text when it has
         // any; library codes, and driver codes without text, get a generic message such as "Data
         // acquisition error 3006 on board 0."
         get
         {
            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return "No errors.";
            }
            if (ErrorCode < GalsarenDaq.ErrorInfo.ErrorCode.DeviceNotDetected)
            {
               string text = CbwApi.Instance.GetErrMsg(ErrorCode);
               if (!string.IsNullOrEmpty(text))
               {
                  return text;
               }
            }
            return string.Format(CultureInfo.InvariantCulture, "Data acquisition error {0} on board {1}.", ErrorCode, deviceID);
         }
      }

      public GalsarenDaq.Status Status { get; set; }

      public List<GalsarenDaq.ChannelInfo> ChannelInfoList
      {
         get { return channelInfoList; }
      }

      public GalsarenDaq.FunctionInfo FunctionInfo
      {
         get { return functionInfo; }
      }

      /// <summary>Scans acquired (or output) since Start.</summary>
      public int ScanCount
      {
         get { return scanCount; }
         // Written by the software loop thread while the caller reads it, so a value read during a
         // run may already be behind.
         set { scanCount = value; }
      }

      public int ScanCountOld { get; set; }

      /// <summary>Scans already handed to the caller since Start.</summary>
      public long CurrentReadPosition { get; set; }

      public float MaxScanRate
      {
         get { return maxScanRate; }
      }

      public bool PacerSupport
      {
         get { return functionInfo.pacerSupport; }
      }

      public bool PacerOverride
      {
         get { return pacerOverride; }
         set { pacerOverride = value; }
      }

      public float MinHWPacedRate
      {
         get { return functionInfo.minHWPacedRate; }
      }

      public TriggerMode TriggerMode
      {
         get { return m_triggerMode; }
         set { m_triggerMode = value; }
      }

      public SoftwarePacingMode SoftwarePacingMode
      {
         get { return m_softwarePacingMode; }
         set { m_softwarePacingMode = value; }
      }

      public BasicTrigger BasicTrigger
      {
         get { return m_basicTrigger; }
      }

      public CompositeTrigger CompositeTrigger
      {
         get { return compositeTrigger; }
      }

      /// <summary>Software-paced output repeats the last block instead of running dry.</summary>
      public bool Regenerate { get; set; }

      public bool AutoStatus { get; set; }

      public VirtualCounterSize VirtualCounterSize { get; set; }

      public CounterMeasurement CounterMeasurement
      {
         get { return counterMeasurement; }
      }

      public bool CanDoInternalHardwareMeasurements
      {
         get { return _supportsInternalHardwareMeasurements; }
      }

      /// <summary>Counters of the quadrature family with their own angle logic (none here).</summary>
      protected bool CyraTecDesigned
      {
         get { return false; }
      }

      protected bool TaskRunning
      {
         get { return taskRunning; }
         set { taskRunning = value; }
      }

      public static bool IsSharedWithAnalogChannels(int boardNum)
      {
         // Works on any board number, not only this controller's, by reading the trigger-input
         // capabilities.
         GalsarenDaq.FunctionInfo info = new GalsarenDaq.FunctionInfo();
         DaqDevInfoApi.Instance.GetFunctionInfo(boardNum, GalsarenDaq.FunctionType.FT_TRIGINPUT, ref info);
         return info.sharedWithAnalogChannels;
      }

      public void RaiseErrorOccuredEvent()
      {
         Status = GalsarenDaq.Status.Error;
         // The handler is copied to a local first so that a subscriber removed between the null
         // check and the call does not cause a null reference.
         EventHandler handler = ErrorOccured;
         if (handler != null)
         {
            handler(this, EventArgs.Empty);
         }
      }

      // ---- channels ----

      /// <summary>
      /// Common part of adding a channel: clears the error and remembers the channel. The
      /// subclasses check the channel and put it in the list.
      /// </summary>
      public virtual void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         // Clearing ErrorCode first stops an earlier rejection from sticking to a channel that
         // passes the checks.
         ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
         this.channelInfo = channelInfo;
         if (channelInfo.ExtendedCiInfo != null)
         {
            // The controller's measurement follows the last channel passed here, whether or not a
            // subclass then accepts that channel.
            counterMeasurement = channelInfo.ExtendedCiInfo.MeasurementType;
         }
      }

      /// <summary>
      /// Checks a channel for this controller and appends it: the board, the channel's resource
      /// type (one of allowedTypes, and known to the board unless checkResource is false) and no
      /// duplicate. On failure ErrorCode and Status tell why.
      /// </summary>
      protected bool AddCheckedChannel(GalsarenDaq.ChannelInfo channelInfo, bool checkResource, params GalsarenDaq.ResourceType[] allowedTypes)
      {
         // The checks run in a fixed order and stop at the first failure: board, resource type,
         // board resource, duplicate.
         if (deviceType == 0 || !IsValidDevice(channelInfo.DeviceID))
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BoardNumberInvalid;
            Status = GalsarenDaq.Status.Error;
            return false;
         }
         // The type must be one of the allowedTypes passed by the subclass.
         if (Array.IndexOf(allowedTypes, channelInfo.Type) < 0)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BadConfigurationInfo;
            Status = GalsarenDaq.Status.Error;
            return false;
         }
         // ValidateChannel has set ErrorCode to InvalidChannel already; only Status is left.
         if (checkResource && !ValidateChannel(channelInfo))
         {
            Status = GalsarenDaq.Status.Error;
            return false;
         }
         foreach (GalsarenDaq.ChannelInfo existing in channelInfoList)
         {
            // Duplicates are matched on Channel and Type only.
            if (existing.Channel == channelInfo.Channel && existing.Type == channelInfo.Type)
            {
               ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.ChannelAlreadyAdded;
               Status = GalsarenDaq.Status.Error;
               return false;
            }
         }
         // DataIndex is the position the channel takes in the list: the third accepted channel
         // gets 2.
         channelInfo.DataIndex = channelInfoList.Count;
         channelInfoList.Add(channelInfo);
         return true;
      }

      protected bool CheckChannelList()
      {
         // An empty list sets ChannelListIsEmpty and Error; Start and SingleIO return right after.
         if (channelInfoList.Count == 0)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.ChannelListIsEmpty;
            Status = GalsarenDaq.Status.Error;
            return false;
         }
         return true;
      }

      protected bool ValidateChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         if (!ValidateChannelType(channelInfo.Type, channelInfo))
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidChannel;
            return false;
         }
         return true;
      }

      /// <summary>True when the board has a resource of this type with the channel's number.</summary>
      protected virtual bool ValidateChannelType(GalsarenDaq.ResourceType type, GalsarenDaq.ChannelInfo channelInfo)
      {
         foreach (GalsarenDaq.ResourceInfo info in resourceInfos)
         {
            // All three must match: the board, the resource type and a code equal to the channel's
            // Channel number.
            if (info.deviceID == deviceID && info.type == type && info.code == channelInfo.Channel)
            {
               return true;
            }
         }
         return false;
      }

      protected bool IsValidDevice(int deviceID)
      {
         // A channel of another board, or any channel when this controller's board is unknown, is
         // refused.
         return deviceID == this.deviceID && deviceType != 0;
      }

      /// <summary>True when the board has the subsystem named by a SupportMask bit.</summary>
      protected bool FunctionSupported(int mask)
      {
         GalsarenDaq.FunctionType type;
         // Only a single SupportMask bit maps to a function type; a combined mask such as
         // AiSupport | AoSupport falls to default and gives false.
         switch (mask)
         {
            case GalsarenDaq.SupportMask.AiSupport: type = GalsarenDaq.FunctionType.AiFunction; break;
            case GalsarenDaq.SupportMask.AoSupport: type = GalsarenDaq.FunctionType.FT_DAC; break;
            case GalsarenDaq.SupportMask.DiSupport: type = GalsarenDaq.FunctionType.DiFunction; break;
            case GalsarenDaq.SupportMask.DoSupport: type = GalsarenDaq.FunctionType.DoFunction; break;
            case GalsarenDaq.SupportMask.CiSupport: type = GalsarenDaq.FunctionType.Ctr; break;
            default: return false;
         }
         GalsarenDaq.FunctionInfo info = new GalsarenDaq.FunctionInfo();
         DaqDevInfoApi.Instance.GetFunctionInfo(deviceID, type, ref info);
         // The board is asked afresh on every call; a subsystem with at least one channel counts
         // as supported.
         return info.numberOfChannels > 0;
      }

      /// <summary>
      /// Fixes the channel list for a run: count, lowest and highest channel, and indexArray,
      /// which maps each position of the first..last span to itself when a listed channel sits
      /// there (-1 otherwise).
      /// </summary>
      public virtual void ProcessChannels()
      {
         // Example: channels 5 and 2 give firstChannel 2, lastChannel 5 and indexArray [0, -1, -1,
         // 3]; with no channels the span and indexArray keep their previous values.
         channelCount = channelInfoList.Count;
         if (channelCount > 0)
         {
            firstChannel = Int32.MaxValue;
            lastChannel = Int32.MinValue;
            foreach (GalsarenDaq.ChannelInfo ci in channelInfoList)
            {
               firstChannel = Math.Min(firstChannel, ci.Channel);
               lastChannel = Math.Max(lastChannel, ci.Channel);
            }
            indexArray = new int[lastChannel - firstChannel + 1];
            for (int i = 0; i < indexArray.Length; i++)
            {
               indexArray[i] = -1;
            }
            foreach (GalsarenDaq.ChannelInfo ci in channelInfoList)
            {
               indexArray[ci.Channel - firstChannel] = ci.Channel - firstChannel;
            }
         }
         // Subclass hook, called even when the list is empty.
         PostProcessChannels();
      }

      public virtual void PostProcessChannels()
      {
      }

      public virtual bool ValidateTimingInfo(bool singleIO)
      {
         return true;
      }

      public virtual bool IsAiControllerTempChannel(int channel, ref int tempChannel)
      {
         return false;
      }

      /// <summary>Prepares counters for a scan; only counter controllers have work to do.</summary>
      public virtual void ConfigureScanCounters(bool configure)
      {
      }

      /// <summary>Sets up how the digital ports are written or read; digital controllers only.</summary>
      public virtual void ResolveDIOMethod()
      {
      }

      // ---- running ----

      protected bool OkToStart()
      {
         // A second start while a task runs is refused with NotImplementedForDeviceType; an
         // unknown board is refused without setting a code.
         if (TaskRunning)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NotImplementedForDeviceType;
            return false;
         }
         return deviceType != 0;
      }

      /// <summary>
      /// Common start: resets the counts and positions of a run. The subclasses start the
      /// hardware or the software pacer.
      /// </summary>
      public virtual void Start(ref float scanRate, int numberOfScans)
      {
         // An empty channel list leaves ErrorCode and Status at ChannelListIsEmpty and Error, and
         // nothing of the previous run is reset.
         if (!CheckChannelList())
         {
            return;
         }
         ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
         // The clamp is written back through ref, so the caller sees the rate actually used:
         // asking 5000 with a limit of 1000 gives 1000. A limit of 0 means no clamp.
         if (maxScanRate > 0 && scanRate > maxScanRate)
         {
            scanRate = maxScanRate;
         }
         this.numberOfScans = numberOfScans;
         // A positive numberOfScans marks a finite run; 0 runs until Stop.
         m_finiteScan = numberOfScans > 0;
         finiteResourcesReleased = false;
         ScanCount = 0;
         ScanCountOld = 0;
         CurrentReadPosition = 0;
         scanIndex = 0;
         previousIndex = -1;
         scanPostSync = false;
         // The transfer buffer is kept when its length already equals channelCount.
         if (dataBufferInXfer == null || dataBufferInXfer.Length != channelCount)
         {
            dataBufferInXfer = new float[channelCount];
         }
         // Seconds per scan, used to advance m_sampleScanTime on each read; a rate of 0 gives 0
         // instead of a division by zero.
         m_intervalTicks = scanRate > 0 ? 1.0 / scanRate : 0;
         // DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds; the reference-day
         // seconds are then taken off.
         m_sampleScanTime = (decimal)DateTime.Now.Ticks / 10000000 - lvDateTimeSeconds;
      }

      public virtual void Stop()
      {
         // TaskRunning is cleared before the joins so the loops leave their while conditions;
         // joining first would wait for threads with no reason to end.
         TaskRunning = false;
         JoinThread(scanLoop);
         JoinThread(scanPacer);
         // Only a running task returns to Idle; an Error status survives Stop.
         if (Status == GalsarenDaq.Status.Running)
         {
            Status = GalsarenDaq.Status.Idle;
         }
      }

      private static void JoinThread(Thread thread)
      {
         // A thread cannot join itself, so a Stop called from the loop thread skips its own join;
         // threads never started or already ended are skipped too.
         if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
         {
            thread.Join();
         }
      }

      public virtual void UpdateStatus()
      {
         // Any error code forces Error. Otherwise a finished finite run, once it reports Idle,
         // releases its resources once per run.
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            Status = GalsarenDaq.Status.Error;
         }
         else if (m_finiteScan && initialized && Status == GalsarenDaq.Status.Idle && !finiteResourcesReleased)
         {
            // The flag is set before the release is called, so later UpdateStatus calls in the
            // same run skip it.
            finiteResourcesReleased = true;
            ReleaseResourcesForFiniteScan();
         }
      }

      protected virtual void ReleaseResourcesForFiniteScan()
      {
      }

      protected void StartAutoStatus()
      {
         // The pool worker calls UpdateStatus every 10 ms and ends as soon as the task stops or
         // Status leaves Running.
         ThreadPool.QueueUserWorkItem(delegate
         {
            while (TaskRunning && Status == GalsarenDaq.Status.Running)
            {
               UpdateStatus();
               Thread.Sleep(10);
            }
         });
      }

      /// <summary>True when the caller has fallen more than a buffer behind the acquisition.</summary>
      protected bool CheckOverrun()
      {
         // Buffer size in scans: for a hardware run totalCount divided by the channel span (400
         // values over channels 0..3 give 100), replaced by the ring length when a software ring
         // exists.
         int bufferScans = channelCount > 0 && totalCount > 0 ? totalCount / Math.Max(1, lastChannel - firstChannel + 1) : 0;
         if (swInputRing != null && swInputRingScans > 0)
         {
            bufferScans = swInputRingScans;
         }
         if (bufferScans <= 0)
         {
            return false;
         }
         // Overrun when the writer is more than one buffer ahead of the reader: with a 10000-scan
         // ring, ScanCount 10500 and read position 400 differ by 10100.
         return ScanCount - CurrentReadPosition > bufferScans;
      }

      protected bool AcquireTaskMutex(TaskMutex mutex)
      {
         // A null mutex means no sharing and always succeeds; a busy one sets
         // NotImplementedForDeviceType and Error.
         if (mutex == null || mutex.Acquire())
         {
            return true;
         }
         ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NotImplementedForDeviceType;
         Status = GalsarenDaq.Status.Error;
         return false;
      }

      protected void ReleaseTaskMutex(TaskMutex mutex)
      {
         if (mutex != null)
         {
            mutex.Release();
         }
      }

      /// <summary>Driver codes that mean the device has gone away.</summary>
      protected bool IsDeadDeviceErrorCode(int errorCode)
      {
         // DEADDEV, BOARDNOTEXIST
         return errorCode == 161 || errorCode == 1028;
      }

      // ---- triggers ----

      /// <summary>Sets the driver trigger for the basic trigger; returns the driver code.</summary>
      public virtual int SetTrigger()
      {
         // Each trigger type picks a driver event code; the two levels passed alongside are 0 for
         // the digital triggers.
         int type;
         switch (m_basicTrigger.Type)
         {
            case BasicTriggerType.None:
               return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
            case BasicTriggerType.DigitalEdge:
               type = m_basicTrigger.Edge == TriggerEdge.Rising ? GalsarenDaq.DigitalTriggerEvent.DigitalBitRisingEdge : GalsarenDaq.DigitalTriggerEvent.DigitalBitFallingEdge;
               return ulSynchronizer.SetTrigger(deviceID, type, 0, 0);
            case BasicTriggerType.DigitalLevel:
               type = m_basicTrigger.DigitalLevel == DigitalLevel.Low ? GalsarenDaq.DigitalTriggerEvent.DigitalBitBelowThreshold : GalsarenDaq.DigitalTriggerEvent.DigitalBitAboveThreshold;
               return ulSynchronizer.SetTrigger(deviceID, type, 0, 0);
            case BasicTriggerType.Analog:
               // TRIGABOVE 0 / TRIGBELOW 1 with the level in volts times 1000.
               type = m_basicTrigger.Slope == TriggerSlope.Positive ? 0 : 1;
               // Example: 2.5 V gives 2500, and the same value is passed as both levels.
               int level = (int)Math.Round(m_basicTrigger.AnalogLevel * 1000);
               return ulSynchronizer.SetTrigger(deviceID, type, level, level);
            case BasicTriggerType.AnalogSlope:
               // TRIG_RISING 14 / TRIG_FALLING 15 between the low and high levels, in volts times 1000.
               type = m_basicTrigger.AnalogSlopeTriggerSlope == TriggerSlope.Positive ? 14 : 15;
               // Example: a low level of 1.0 V and a high level of 2.0 V are passed as 1000 and
               // 2000.
               return ulSynchronizer.SetTrigger(deviceID, type, (int)Math.Round(m_basicTrigger.AnalogSlopeTriggerLowLevel * 1000), (int)Math.Round(m_basicTrigger.AnalogSlopeTriggerHighLevel * 1000));
            case BasicTriggerType.Digital8:
               // TRIG_POS_EDGE 12 / TRIG_NEG_EDGE 13 on the external digital trigger input.
               type = m_basicTrigger.Edge == TriggerEdge.Rising ? 12 : 13;
               return ulSynchronizer.SetTrigger(deviceID, type, 0, 0);
            case BasicTriggerType.Digital4Pattern:
               // TRIG_HIGH 10 when the input equals the high level, TRIG_LOW 11 otherwise.
               type = m_basicTrigger.DigitalLevel == DigitalLevel.EqualTo ? 10 : 11;
               return ulSynchronizer.SetTrigger(deviceID, type, 0, 0);
            default:
               return GalsarenDaq.ErrorInfo.ErrorCode.InvalidTriggerType;
         }
      }

      // ---- composite trigger validation (used by CompositeTriggerStart/Stop) ----

      private bool Reject(int errorCode)
      {
         // Sets ErrorCode but not Status and always returns false, so the checks below can be
         // written as condition || Reject(code).
         ErrorCode = errorCode;
         return false;
      }

      internal bool ValidateAnalogSWTriggerSense(CompositeTriggerStartStopBase trigger, AnalogSWTriggerSense sense)
      {
         // Enum.IsDefined rejects any integer cast to the enum that names no member.
         return Enum.IsDefined(typeof(AnalogSWTriggerSense), sense) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForAnalogSWTriggerSense);
      }

      internal bool ValidateDigitalPatternTriggerSense(CompositeTriggerStartStopBase trigger, DigitalPatternTriggerSense sense)
      {
         return Enum.IsDefined(typeof(DigitalPatternTriggerSense), sense) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForDigitalPatternTriggerSense);
      }

      internal bool ValidateCounterChannelTriggerSense(CompositeTriggerStartStopBase trigger, CounterChannelTriggerSense sense)
      {
         return Enum.IsDefined(typeof(CounterChannelTriggerSense), sense) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForCounterChannelTriggerSense);
      }

      internal bool ValidateAnalogHWTriggerSense(AnalogHWTriggerSense sense)
      {
         return Enum.IsDefined(typeof(AnalogHWTriggerSense), sense) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForAnalogHWTriggerSense);
      }

      internal bool ValidateExtTTLTriggerSense(CompositeTriggerStart trigger, ExtTTLTriggerSense sense)
      {
         return Enum.IsDefined(typeof(ExtTTLTriggerSense), sense) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForExtTTLTriggerSense);
      }

      /// <summary>
      /// A trigger channel is written as a channel name with a number at its end ("ai3", "Ci1");
      /// the number is returned.
      /// </summary>
      internal bool ValidateTriggerChannel(string channel, out int channelNumber)
      {
         channelNumber = 0;
         if (string.IsNullOrEmpty(channel))
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForTriggerChannel);
         }
         // Walks back from the end over digits: "ai3" leaves "3" to parse; "ai" has no digits, and
         // a digit run too long for int fails TryParse, so both are rejected.
         int start = channel.Length;
         while (start > 0 && char.IsDigit(channel[start - 1]))
         {
            start--;
         }
         if (start == channel.Length || !int.TryParse(channel.Substring(start), NumberStyles.Integer, CultureInfo.InvariantCulture, out channelNumber))
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForTriggerChannel);
         }
         return true;
      }

      /// <summary>Start trigger types need a board with composite triggering; None is always allowed.</summary>
      internal bool ValidateTriggerType(CompositeStartTriggerType type)
      {
         // An undefined value fails before the capability check, with InvalidTriggerType.
         if (!Enum.IsDefined(typeof(CompositeStartTriggerType), type))
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidTriggerType);
         }
         // None passes even on boards without composite triggering; any other defined type needs
         // compositeTriggerSupport.
         if (type != CompositeStartTriggerType.None && !functionInfo.compositeTriggerSupport)
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.CompositeTriggerNotSupportedByDevice);
         }
         return true;
      }

      internal bool ValidateTriggerType(CompositeStopTriggerType type)
      {
         if (!Enum.IsDefined(typeof(CompositeStopTriggerType), type))
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidTriggerType);
         }
         if (type != CompositeStopTriggerType.None && !functionInfo.compositeTriggerSupport)
         {
            return Reject(GalsarenDaq.ErrorInfo.ErrorCode.CompositeTriggerNotSupportedByDevice);
         }
         return true;
      }

      internal bool IsStartTriggerChannelInChannelInfoList(CompositeStartTriggerType type, int channel)
      {
         switch (type)
         {
            case CompositeStartTriggerType.AnalogHW:
            case CompositeStartTriggerType.AnalogSW:
               // Either the composite-member type or the plain type of the same kind counts as a
               // match.
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI, GalsarenDaq.ResourceType.AD_CHAN);
            case CompositeStartTriggerType.Counter:
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI, GalsarenDaq.ResourceType.CEVENTCOUNTER);
            case CompositeStartTriggerType.DigitalPattern:
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_BIT_DIO, GalsarenDaq.ResourceType.DI_PORT);
            default:
               // No trigger type, or an external trigger: there is no channel to find.
               return true;
         }
      }

      internal bool IsStopTriggerChannelInChannelInfoList(CompositeStopTriggerType type, int channel)
      {
         switch (type)
         {
            case CompositeStopTriggerType.AnalogSW:
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI, GalsarenDaq.ResourceType.AD_CHAN);
            case CompositeStopTriggerType.Counter:
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI, GalsarenDaq.ResourceType.CEVENTCOUNTER);
            case CompositeStopTriggerType.DigitalPattern:
               return HasTriggerChannel(channel, GalsarenDaq.ResourceType.SINGLE_BIT_DIO, GalsarenDaq.ResourceType.DI_PORT);
            default:
               return true;
         }
      }

      private bool HasTriggerChannel(int channel, GalsarenDaq.ResourceType compositeType, GalsarenDaq.ResourceType plainType)
      {
         // The first listed channel with the number and one of the two types ends the search; none
         // sets TriggerChannelNotInChannelList.
         foreach (GalsarenDaq.ChannelInfo ci in channelInfoList)
         {
            if (ci.Channel == channel && (ci.Type == compositeType || ci.Type == plainType))
            {
               return true;
            }
         }
         return Reject(GalsarenDaq.ErrorInfo.ErrorCode.TriggerChannelNotInChannelList);
      }

      /// <summary>An analog level must lie inside the range of the trigger channel.</summary>
      internal bool ValidateCompositeAnalogLevel(CompositeTriggerStartStopBase trigger, double level)
      {
         foreach (GalsarenDaq.ChannelInfo ci in channelInfoList)
         {
            // Only the first matching analog channel is checked; its requested limits are
            // inclusive, so a level equal to a limit passes.
            if (ci.Channel == trigger.TriggerChannel && (ci.Type == GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI || ci.Type == GalsarenDaq.ResourceType.AD_CHAN))
            {
               if (level > ci.ExtendedAioInfo.RequestedUpperLimit)
               {
                  return Reject(GalsarenDaq.ErrorInfo.ErrorCode.TriggerLevelGreaterThanChannelUpperLimit);
               }
               if (level < ci.ExtendedAioInfo.RequestedLowerLimit)
               {
                  return Reject(GalsarenDaq.ErrorInfo.ErrorCode.TriggerLevelLessThanChannelLowerLimit);
               }
               return true;
            }
         }
         return Reject(GalsarenDaq.ErrorInfo.ErrorCode.TriggerChannelNotInChannelList);
      }

      /// <summary>A digital pattern must fit the port of the trigger channel.</summary>
      internal bool ValidateDigitalPatternTriggerLevel(CompositeTriggerStartStopBase trigger, int pattern)
      {
         foreach (GalsarenDaq.ChannelInfo ci in channelInfoList)
         {
            if (ci.Channel == trigger.TriggerChannel && (ci.Type == GalsarenDaq.ResourceType.SINGLE_BIT_DIO || ci.Type == GalsarenDaq.ResourceType.DI_PORT))
            {
               // A channel without a mask allows eight bits: pattern 0x1FF has bit 8 outside 0xFF
               // and is rejected; a negative pattern is rejected too.
               int mask = ci.Mask != 0 ? ci.Mask : 0xFF;
               return (pattern >= 0 && (pattern & ~mask) == 0) || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForTriggerChannel);
            }
         }
         return Reject(GalsarenDaq.ErrorInfo.ErrorCode.TriggerChannelNotInChannelList);
      }

      /// <summary>A counter level is a count: it cannot be negative.</summary>
      internal bool ValidateCounterTriggerLevel(CompositeTriggerStartStopBase trigger, int level)
      {
         return level >= 0 || Reject(GalsarenDaq.ErrorInfo.ErrorCode.InvalidValueForCounterTriggerLevel);
      }

      // ---- counter helpers ----

      /// <summary>
      /// Running count of channel index across rollovers of the hardware counter: adds the
      /// distance from the previous to the current raw count (modulo the counter's range) to the
      /// virtual count, which itself wraps at m_maxVirtualCount.
      /// </summary>
      protected long GetVirtualCount(int index, GalsarenDaq.FunctionInfo info, int currentCount, int previousCount)
      {
         // Raw counts are read as unsigned and taken modulo maxCount + 1, so the delta holds
         // across one hardware rollover. Example: maxCount 65535, previous 65530 and current 5
         // counting up give 5 - 65530 + 65536 = 11.
         long range = (long)(uint)info.maxCount + 1;
         long current = (long)(uint)currentCount % range;
         long previous = (long)(uint)previousCount % range;
         long delta = info.countUp ? current - previous : previous - current;
         if (delta < 0)
         {
            delta += range;
         }
         // The virtual count array grows on demand; a new slot starts at 0.
         if (index >= m_virtualCount.Length)
         {
            Array.Resize(ref m_virtualCount, index + 1);
         }
         // The limit is m_maxVirtualCount when set, else 2 raised to the numeric value of
         // VirtualCounterSize, minus 1. With a limit of 65535, a virtual count of 65530 plus 11
         // gives 65541, which wraps to 5.
         long maximum = m_maxVirtualCount > 0 ? m_maxVirtualCount : (long)Math.Pow(2, (double)VirtualCounterSize) - 1;
         long value = m_virtualCount[index] + delta;
         if (value > maximum)
         {
            value -= maximum + 1;
         }
         m_virtualCount[index] = value;
         return value;
      }

      /// <summary>Encoder angle in degrees from a count and the channel's pulses per revolution.</summary>
      protected double GetEncoderAngle(GalsarenDaq.ChannelInfo channelInfo, EncoderAngleReference reference, int count)
      {
         // Pulses per revolution below 1 fall back to 1, so every angle is then 0.
         double pulses = channelInfo.ExtendedCiInfo.PulsesPerRevolution > 0 ? channelInfo.ExtendedCiInfo.PulsesPerRevolution : 1;
         // FromMaxCount measures backwards from the top of the counter range: with maxCount 65535,
         // count 65286 gives -250, and with 1000 pulses the angle is -90 degrees; counting from
         // zero, count 250 gives 90 degrees.
         double position = reference == EncoderAngleReference.FromMaxCount
            ? -((double)(uint)functionInfo.maxCount - (uint)count + 1)
            : count;
         return (position % pulses) * 360.0 / pulses;
      }

      /// <summary>
      /// The scan-counter mode word for the driver: range limit, recycle, clear-on-read, count
      /// direction and gate bits of the channel's settings.
      /// </summary>
      protected uint GetScanCounterConfigMode(GalsarenDaq.ExtendedCiInfo info)
      {
         // Each setting adds its own bit, and Period, PulseWidth, Timing and Encoder add a
         // measurement code in bits 8 to 10; ClearOnRead with CountDown and Period gives 0x103.
         // Other measurement types add nothing.
         uint mode = 0;
         if (info.ClearOnRead) mode |= 0x1;
         if (info.CountDirection == CountDirection.CountDown) mode |= 0x2;
         if (info.RangeLimitOn) mode |= 0x4;
         if (info.Recycle) mode |= 0x8;
         if (info.InvertGate) mode |= 0x10;
         if (info.GateFunction != GateFunction.None) mode |= 0x20;
         switch (info.MeasurementType)
         {
            case CounterMeasurement.Period: mode |= 0x100; break;
            case CounterMeasurement.PulseWidth: mode |= 0x200; break;
            case CounterMeasurement.Timing: mode |= 0x300; break;
            case CounterMeasurement.Encoder: mode |= 0x400; break;
         }
         return mode;
      }

      /// <summary>Loads an encoder counter with its initial count; returns the driver code.</summary>
      protected int LoadEncoderInitialPosition(GalsarenDaq.ChannelInfo channelInfo)
      {
         // The long initial count is cast to uint, so only its low 32 bits are loaded.
         return ulSynchronizer.CLoad(deviceID, channelInfo.Channel, (uint)channelInfo.ExtendedCiInfo.InitialCount);
      }

      /// <summary>Configures every encoder channel of the list as a quadrature (encoder) scan counter.</summary>
      protected void ConfigureScanCountersForQuadratureDecoding(List<GalsarenDaq.ChannelInfo> channels)
      {
         foreach (GalsarenDaq.ChannelInfo ci in channels)
         {
            // Only encoder channels are configured; the first driver error is kept in ErrorCode
            // and ends the loop, while earlier channels stay configured.
            if (ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder)
            {
               ErrorCode = ulSynchronizer.CConfigScan(deviceID, ci.Channel, (int)GetScanCounterConfigMode(ci.ExtendedCiInfo), (int)ci.ExtendedCiInfo.DebounceTime,
                  (int)ci.ExtendedCiInfo.DebounceMode, (int)ci.ExtendedCiInfo.EdgeDetection, (int)ci.ExtendedCiInfo.MeasurementTickSize, ci.ExtendedCiInfo.MapChannel);
               if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
               {
                  return;
               }
            }
         }
      }

      /// <summary>All counters of one scan must use one kind of measurement.</summary>
      protected void CheckScanCounterConfiguration(List<GalsarenDaq.ChannelInfo> channels)
      {
         // An empty list passes with nothing checked.
         if (channels.Count == 0)
         {
            return;
         }
         // The first channel's measurement is the reference; a mismatch only counts as an error on
         // pacer-capable subsystems whose pacer is not overridden.
         CounterMeasurement first = channels[0].ExtendedCiInfo.MeasurementType;
         foreach (GalsarenDaq.ChannelInfo ci in channels)
         {
            if (ci.ExtendedCiInfo.MeasurementType != first && functionInfo.pacerSupport && !pacerOverride)
            {
               ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidMeasurementType;
               Status = GalsarenDaq.Status.Error;
               return;
            }
         }
      }

      /// <summary>Copies scans from the native scan buffer (32-bit values), scan by scan.</summary>
      protected int[] CopyFromULIntBuffer(int scans)
      {
         // The stride is the channel span, not the channel count, so gaps in the span are copied
         // as well.
         int stride = Math.Max(1, lastChannel - firstChannel + 1);
         int[] result = new int[scans * stride];
         for (int j = 0; j < scans; j++)
         {
            // The buffer position wraps at totalCount: stride 4, totalCount 400 and read position
            // 99 make scan j = 1 start at (100 * 4) % 400 = 0. The byte offset is position * 4
            // because each value is 32 bits.
            long position = ((CurrentReadPosition + j) * stride) % Math.Max(totalCount, stride);
            Marshal.Copy(IntPtr.Add(memory.Handle, (int)position * 4), result, j * stride, stride);
         }
         return result;
      }

      protected uint[] CopyFromULUIntBuffer(int scans)
      {
         int[] values = CopyFromULIntBuffer(scans);
         uint[] result = new uint[values.Length];
         for (int i = 0; i < values.Length; i++)
         {
            // unchecked reinterprets the bits, so -1 becomes 4294967295.
            result[i] = unchecked((uint)values[i]);
         }
         return result;
      }

      // ---- reading ----

      public virtual void GetNextScanData(float[] scanData, ref bool bufferOverrun)
      {
         // The narrower overloads all route through the double block read and convert afterwards.
         double[] values = new double[scanData.Length];
         GetNextScanData(values, ref bufferOverrun);
         for (int i = 0; i < values.Length; i++)
         {
            scanData[i] = (float)values[i];
         }
      }

      public virtual void GetNextScanData(double[] scanData, ref bool bufferOverrun)
      {
         // A one-scan block of channel rows is read and its single column copied out.
         double[,] block = new double[scanData.Length, 1];
         GetNextScanBlock(block, 1, ref bufferOverrun);
         for (int i = 0; i < scanData.Length; i++)
         {
            scanData[i] = block[i, 0];
         }
      }

      public virtual void GetNextScanBlock(float[,] scanData, int numberOfScans, ref bool bufferOverrun)
      {
         double[,] block = new double[scanData.GetLength(0), numberOfScans];
         GetNextScanBlock(block, numberOfScans, ref bufferOverrun);
         for (int i = 0; i < scanData.GetLength(0); i++)
         {
            for (int j = 0; j < numberOfScans; j++)
            {
               scanData[i, j] = (float)block[i, j];
            }
         }
      }

      /// <summary>
      /// Reads the next scans of a software-paced input run (rows = channels by DataIndex).
      /// </summary>
      public virtual void GetNextScanBlock(double[,] scanData, int numberOfScans, ref bool bufferOverrun)
      {
         // Without a software input ring there is nothing to read here; FunctionNotSupported is
         // set and scanData is left untouched.
         bufferOverrun = false;
         if (swInputRing == null)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
            return;
         }
         // Overrun is judged before the read and does not stop it; the ring slots may already have
         // been overwritten.
         bufferOverrun = CheckOverrun();
         for (int j = 0; j < numberOfScans; j++)
         {
            // Ring scans wrap at swInputRingScans: read position 10002 in a 10000-scan ring reads
            // ring scan 2.
            int ringScan = (int)((CurrentReadPosition + j) % swInputRingScans);
            for (int i = 0; i < channelCount; i++)
            {
               scanData[channelInfoList[i].DataIndex, j] = swInputRing[ringScan * channelCount + i];
            }
         }
         CurrentReadPosition += numberOfScans;
         // m_sampleScanTime moves by one scan interval per scan read: 100 scans at 0.01 s add 1 s.
         m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);
      }

      /// <summary>Block read into any two-dimensional numeric array (e.g. uint[,] for ports).</summary>
      public virtual void GetNextScanBlock(Array scanData, int numberOfScans, ref bool bufferOverrun)
      {
         double[,] block = new double[scanData.GetLength(0), numberOfScans];
         GetNextScanBlock(block, numberOfScans, ref bufferOverrun);
         // The element type of the caller's array decides the conversion; Convert.ChangeType
         // rounds a double to the nearest integer for integer element types.
         Type elementType = scanData.GetType().GetElementType();
         for (int i = 0; i < scanData.GetLength(0); i++)
         {
            for (int j = 0; j < numberOfScans; j++)
            {
               scanData.SetValue(Convert.ChangeType(block[i, j], elementType, CultureInfo.InvariantCulture), i, j);
            }
         }
      }

      public virtual void SingleIO(float[] scanData, double timeOutValue, out bool timedOut)
      {
         // The float values are widened, passed to the double overload and narrowed back, so an
         // output call hands them back as they came.
         double[] values = new double[scanData.Length];
         for (int i = 0; i < values.Length; i++)
         {
            values[i] = scanData[i];
         }
         SingleIO(values, timeOutValue, out timedOut);
         for (int i = 0; i < values.Length; i++)
         {
            scanData[i] = (float)values[i];
         }
      }

      public virtual void SingleIO(uint[] scanData, double timeOutValue, out bool timedOut)
      {
         double[] values = new double[scanData.Length];
         for (int i = 0; i < values.Length; i++)
         {
            values[i] = scanData[i];
         }
         SingleIO(values, timeOutValue, out timedOut);
         for (int i = 0; i < values.Length; i++)
         {
            // Negative values read back become 0 before the uint cast.
            scanData[i] = (uint)Math.Max(0, values[i]);
         }
      }

      /// <summary>
      /// One scan: input controllers read every channel into scanData[DataIndex], output
      /// controllers write scanData[DataIndex] to every channel.
      /// </summary>
      public virtual void SingleIO(double[] scanData, double timeOutValue, out bool timedOut)
      {
         timedOut = false;
         if (!CheckChannelList())
         {
            return;
         }
         // scan is in list order, while scanData is indexed by DataIndex.
         double[] scan = new double[channelCount];
         if (IsOutput)
         {
            for (int i = 0; i < channelCount; i++)
            {
               // Each channel's value comes from its DataIndex slot, so scanData must be at least
               // as long as the highest DataIndex + 1.
               scan[i] = scanData[channelInfoList[i].DataIndex];
            }
            ErrorCode = WriteScan(scan);
         }
         else
         {
            ErrorCode = ReadScan(scan);
            // On a failed read scanData keeps its previous contents.
            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               for (int i = 0; i < channelCount; i++)
               {
                  scanData[channelInfoList[i].DataIndex] = scan[i];
               }
            }
         }
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            Status = GalsarenDaq.Status.Error;
            return;
         }
         // A successful single scan counts as one scan and leaves the controller Idle.
         ScanCount = 1;
         Status = GalsarenDaq.Status.Idle;
      }

      // ---- per-subsystem single scans (software pacing and SingleIO) ----

      /// <summary>True for controllers that write (AO, DO, composite output).</summary>
      protected virtual bool IsOutput
      {
         get { return false; }
      }

      /// <summary>Reads one value per listed channel, in list order; returns the driver code.</summary>
      protected virtual int ReadScan(double[] scan)
      {
         // Base versions fail with FunctionNotSupported; a subclass that supports single scans or
         // software pacing overrides the one it needs.
         return GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
      }

      /// <summary>Writes one value per listed channel, in list order; returns the driver code.</summary>
      protected virtual int WriteScan(double[] scan)
      {
         return GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
      }

      // ---- software pacing ----

      /// <summary>
      /// Ticks ScanCount at the software pace (swPacerTargetTime ms per scan) while the task runs;
      /// a finite run ends after numberOfScans.
      /// </summary>
      protected void ScanPacerThread()
      {
         // Scan n is counted once n * swPacerTargetTime ms have passed: at 10 ms per scan the
         // third tick comes at 30 ms. Late ticks are caught up on consecutive passes without
         // sleeping.
         Stopwatch watch = Stopwatch.StartNew();
         long due = 1;
         while (TaskRunning)
         {
            double elapsedMs = watch.ElapsedTicks * stopWatchResolution * 1000.0;
            if (elapsedMs >= due * swPacerTargetTime)
            {
               ++ScanCount;
               ++due;
               // A finite run stops the task itself after numberOfScans ticks; 0 runs until Stop.
               if (numberOfScans != 0 && ScanCount >= numberOfScans)
               {
                  TaskRunning = false;
                  break;
               }
            }
            else
            {
               // A sleep time of 0 or below still sleeps 1 ms.
               Thread.Sleep(Math.Max(1, pacerThreadSleepTime));
            }
         }
      }

      /// <summary>Starts the software-paced input loop: ReadScan at scanRate into a ring of scans.</summary>
      protected void StartSoftwarePacedInput(float rate, int scans)
      {
         scanRate = rate;
         // A positive scans count sets the ring length; otherwise it is at least
         // nonPacedSampleSize scans, or 10 seconds' worth at high rates: 2000 scans per second
         // give 20000.
         swInputRingScans = scans > 0 ? scans : Math.Max(nonPacedSampleSize, (int)(rate * 10));
         swInputRing = new double[swInputRingScans * channelCount];
         swPacerTargetTime = 1000.0 / rate;
         TaskRunning = true;
         // Status and TaskRunning are set before the thread starts, so a caller checking them
         // right after this call sees a running task.
         Status = GalsarenDaq.Status.Running;
         scanStartTime = Utility.GetCurrentTime();
         initialized = true;
         scanLoop = new Thread(SoftwareInputLoop);
         // A background thread does not keep the process alive after the caller's threads end.
         scanLoop.IsBackground = true;
         scanLoop.Start();
      }

      private void SoftwareInputLoop()
      {
         Stopwatch watch = Stopwatch.StartNew();
         double[] scan = new double[channelCount];
         long done = 0;
         while (TaskRunning)
         {
            // Scans due so far: elapsed ms / ms per scan + 1. At 10 ms per scan and 25 ms elapsed
            // 3 scans are due, so the loop reads until done reaches 3 and then sleeps 1 ms at a
            // time.
            long due = (long)(watch.ElapsedTicks * stopWatchResolution * 1000.0 / swPacerTargetTime) + 1;
            if (done >= due)
            {
               Thread.Sleep(1);
               continue;
            }
            // A failed read ends the run with the driver code in ErrorCode and Error status; scans
            // already in the ring stay readable.
            int result = ReadScan(scan);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               ErrorCode = result;
               Status = GalsarenDaq.Status.Error;
               break;
            }
            // Once the ring is full, new scans overwrite the oldest; CheckOverrun reports when the
            // reader has fallen that far behind.
            int ringScan = (int)(done % swInputRingScans);
            Array.Copy(scan, 0, swInputRing, ringScan * channelCount, channelCount);
            done++;
            // ScanCount is the total read, not the ring position; readers compare it with
            // CurrentReadPosition.
            ScanCount = (int)done;
            if (numberOfScans != 0 && done >= numberOfScans)
            {
               break;
            }
         }
         // Ending by error, count or Stop all clear TaskRunning; only a Running status becomes
         // Idle, so an Error set above stays.
         TaskRunning = false;
         if (Status == GalsarenDaq.Status.Running)
         {
            Status = GalsarenDaq.Status.Idle;
         }
      }

      /// <summary>Scans written per SetNextScanData call of a software-paced output run.</summary>
      public void SetTimingSampleCount(int sampleCount, SampleMode sampleMode)
      {
         // Finite mode also sets m_finiteScan, which UpdateStatus uses to release resources after
         // the run.
         swOutputBlockScans = sampleCount;
         m_finiteScan = sampleMode == SampleMode.Finite;
      }

      /// <summary>Empties the software-paced output queue before a new run.</summary>
      public void ResetSwPacedOutputBuffers()
      {
         // Clears the pending blocks, the block kept for regeneration and the under-run flag under
         // the queue lock the output loop uses.
         lock (swOutputQueue)
         {
            swOutputQueue.Clear();
            swOutputLastBlock = null;
            swOutputUnderRun = false;
         }
      }

      /// <summary>
      /// Queues scans for output (rows = channels by DataIndex, columns = scans). Waits up to
      /// timeOut ms while the queue is full; reports an under-run seen since the last call.
      /// </summary>
      public void SetNextScanData(double[,] data, double timeOut, out bool timedOut, out bool underRun, out long samplesWritten)
      {
         // The block is flattened scan by scan in list order: two channels and three scans give
         // c0s0, c1s0, c0s1, c1s1, c0s2, c1s2.
         double[] block = new double[data.GetLength(1) * channelCount];
         for (int j = 0; j < data.GetLength(1); j++)
         {
            for (int i = 0; i < channelCount; i++)
            {
               int row = channelInfoList[i].DataIndex;
               // A channel whose DataIndex has no row in data is written as 0.
               block[j * channelCount + i] = row < data.GetLength(0) ? data[row, j] : 0;
            }
         }
         QueueOutputBlock(block, data.GetLength(1), timeOut, out timedOut, out underRun, out samplesWritten);
      }

      public void SetNextScanData(uint[,] data, double timeOut, out bool timedOut, out bool underRun, out long samplesWritten)
      {
         double[,] values = new double[data.GetLength(0), data.GetLength(1)];
         for (int i = 0; i < data.GetLength(0); i++)
         {
            for (int j = 0; j < data.GetLength(1); j++)
            {
               values[i, j] = data[i, j];
            }
         }
         SetNextScanData(values, timeOut, out timedOut, out underRun, out samplesWritten);
      }

      /// <summary>
      /// Analog and digital data of a composite output: the analog rows come first in the channel
      /// list order, then the digital rows.
      /// </summary>
      public void SetNextScanData(double[,] analogData, double[,] digitalData, double timeOut, out bool timedOut, out bool underRun, out long samplesWritten)
      {
         // The longer input decides the scan count and the shorter is padded with zeros: analog 2
         // x 5 with digital 1 x 3 gives 3 x 5, with the digital row 0 in scans 3 and 4.
         int scans = Math.Max(analogData.GetLength(1), digitalData.GetLength(1));
         int analogRows = analogData.GetLength(0);
         double[,] values = new double[analogRows + digitalData.GetLength(0), scans];
         for (int j = 0; j < scans; j++)
         {
            for (int i = 0; i < analogRows; i++)
            {
               values[i, j] = j < analogData.GetLength(1) ? analogData[i, j] : 0;
            }
            for (int i = 0; i < digitalData.GetLength(0); i++)
            {
               values[analogRows + i, j] = j < digitalData.GetLength(1) ? digitalData[i, j] : 0;
            }
         }
         SetNextScanData(values, timeOut, out timedOut, out underRun, out samplesWritten);
      }

      private void QueueOutputBlock(double[] block, int scans, double timeOut, out bool timedOut, out bool underRun, out long samplesWritten)
      {
         timedOut = false;
         samplesWritten = 0;
         Stopwatch waited = Stopwatch.StartNew();
         lock (swOutputQueue)
         {
            // At most OutputQueueBlocks blocks wait; a full queue makes the caller wait for the
            // output loop to take one.
            while (swOutputQueue.Count >= OutputQueueBlocks)
            {
               double left = timeOut - waited.Elapsed.TotalMilliseconds;
               // Monitor.Wait releases the lock while waiting, so the output loop can dequeue and
               // pulse; waits come in slices of at most 100 ms with the remaining time rechecked,
               // so a timeOut of 0 with a full queue times out at once without queueing.
               if (left <= 0 || !Monitor.Wait(swOutputQueue, TimeSpan.FromMilliseconds(Math.Min(left, 100))))
               {
                  if (timeOut - waited.Elapsed.TotalMilliseconds <= 0)
                  {
                     timedOut = true;
                     underRun = swOutputUnderRun;
                     return;
                  }
               }
            }
            swOutputQueue.Enqueue(block);
            // The under-run seen since the previous accepted block is reported once and then
            // cleared.
            underRun = swOutputUnderRun;
            swOutputUnderRun = false;
         }
         // samplesWritten counts scans, not single values, and stays 0 on timeout.
         samplesWritten = scans;
      }

      /// <summary>Starts the software-paced output loop: WriteScan at scanRate from the queue.</summary>
      protected void StartSoftwarePacedOutput(float rate)
      {
         // No ring is made here; blocks come only from SetNextScanData, so data queued before this
         // call is written first.
         scanRate = rate;
         swPacerTargetTime = 1000.0 / rate;
         TaskRunning = true;
         Status = GalsarenDaq.Status.Running;
         initialized = true;
         scanLoop = new Thread(SoftwareOutputLoop);
         scanLoop.IsBackground = true;
         scanLoop.Start();
      }

      private void SoftwareOutputLoop()
      {
         Stopwatch watch = Stopwatch.StartNew();
         double[] scan = new double[channelCount];
         double[] current = null;
         int position = 0;
         long done = 0;
         while (TaskRunning)
         {
            // Scans due so far, from the running time of the output watch.
            long due = (long)(watch.ElapsedTicks * stopWatchResolution * 1000.0 / swPacerTargetTime) + 1;
            if (done >= due)
            {
               Thread.Sleep(1);
               continue;
            }
            // A new block is needed at the start and once every scan of the current block is
            // written.
            if (current == null || position * channelCount >= current.Length)
            {
               current = NextOutputBlock();
               position = 0;
               if (current == null)
               {
                  // Nothing to write: the output holds its last value and the run waits.
                  Thread.Sleep(1);
                  // Pausing the watch keeps idle time out of the schedule, so when data arrives it
                  // is written at the normal rate instead of in a burst to catch up.
                  watch.Stop();
                  continue;
               }
               watch.Start();
            }
            // Copies the next scan of the flattened block into the list-order scan handed to
            // WriteScan.
            Array.Copy(current, position * channelCount, scan, 0, channelCount);
            position++;
            // A failed write ends the run with its code in ErrorCode and Error status.
            int result = WriteScan(scan);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               ErrorCode = result;
               Status = GalsarenDaq.Status.Error;
               break;
            }
            done++;
            ScanCount = (int)done;
            // numberOfScans counts scans written, including those of repeated blocks.
            if (numberOfScans != 0 && done >= numberOfScans)
            {
               break;
            }
         }
         // As in the input loop, only a Running status becomes Idle.
         TaskRunning = false;
         if (Status == GalsarenDaq.Status.Running)
         {
            Status = GalsarenDaq.Status.Idle;
         }
      }

      private double[] NextOutputBlock()
      {
         // Called only from the output loop; it takes the same lock as QueueOutputBlock.
         lock (swOutputQueue)
         {
            if (swOutputQueue.Count > 0)
            {
               swOutputLastBlock = swOutputQueue.Dequeue();
               // Wakes any SetNextScanData caller waiting for room in the queue.
               Monitor.PulseAll(swOutputQueue);
               return swOutputLastBlock;
            }
            // With Regenerate on, as set by the constructor, the last block repeats; an empty
            // queue before any block has arrived still returns null.
            if (Regenerate && swOutputLastBlock != null)
            {
               return swOutputLastBlock;
            }
            swOutputUnderRun = true;
            return null;
         }
      }
   }
}
