/*
 * Drives the counter inputs of one device through shared per-channel state. AddChannel validates
 * and appends channels. ProcessChannels sizes the per-channel arrays and picks hardware or
 * software pacing limits. Start then either launches a device-driven background scan into a 32-bit
 * memory buffer, or starts polling threads that fill swPacedCounterBuffer or dataBufferInXfer
 * under m_swPacedDataMutex. GetNextScanData and GetNextScanBlock read those buffers through
 * wrapping indexes and turn raw counts into virtual counts, rates, periods, widths or encoder
 * angles. SingleIO configures each unconfigured counter by its mask and reads every channel once,
 * and Stop clears configuration, ends the task and releases the task mutex taken in Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ULx {
    /// <summary>
    /// CiDaqController encapsulates all of the functionality necessary for control of a counter-timer subsystem.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CiDaqController : GalsarenDaqController {
        //Define bits of counter status word
        private const int CountUpDown = 32; //1<<5
        /// <summary>
        /// Bit values of the quadrature counter status word. Get7266CountValue tests the same two
        /// bits, 1 and 2, directly against quadCounterStatus to decide when to switch the encoder
        /// angle reference.
        /// </summary>
        private const int encoderUnderflow = 1;
        private const int encoderOverflow = 2;

        /// <summary>
        /// Created unsignalled and reset before each software-paced measurement start.
        /// MeasurementLoopThread sets it as soon as it has marked Status as Running, and
        /// StartNonPacedCounter blocks on it, so Start does not return before the measurement
        /// thread is live.
        /// </summary>
        private AutoResetEvent _measurementLoopWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Ring of software-paced results, interleaved by channel: with three channels, one scan
        /// fills three consecutive slots. Its length is totalCount. Writers advance
        /// swPacedWriteIndex and readers advance swPacedReadIndex, and each index returns to 0 when
        /// it reaches totalCount.
        /// </summary>
        private double[] swPacedCounterBuffer;
        /// <summary>
        /// recycleMode and outputControl are fixed arguments to Config9513 in LoadCounter and both
        /// SingleIO overloads. gateControl, specialGate, reload, bcdMode and countDirection below
        /// supply the remaining arguments of that call.
        /// </summary>
        private int recycleMode = 1;
        private int outputControl = 2;
        /// <summary>
        /// Per-channel arrays, reallocated and zeroed by ProcessChannels every time the channel
        /// list is processed, so their length always matches channelInfoList.Count at that moment.
        /// </summary>
        private long[] m_previousVirtualCount;
        private long[] m_previousTicks;
        private bool[] m_countingStarted;
        /// <summary>
        /// Number of scans MeasurementLoopThread has completed. In continuous mode it is kept below
        /// the ring capacity in scans. In finite mode, the loop ends when it times channelCount
        /// equals totalCount.
        /// </summary>
        private long m_measurementCount;
        /// <summary>
        /// Thread running MeasurementLoopThread. On the software-paced path, Stop joins it before
        /// reporting Idle.
        /// </summary>
        private Thread m_measurementThread;
        /// <summary>
        /// MeasurementTime last validated for each channel. CheckMeasurementTime probes the read
        /// time again only when a channel's MeasurementTime differs from the stored value. The
        /// entries start at zero, so the first check after ProcessChannels always probes unless
        /// MeasurementTime is itself zero.
        /// </summary>
        private double[] m_previousMeasurementTime;

        /// <summary>
        /// Set to true by ProcessChannels and Stop. SingleIO sets it back to false only after every
        /// channel reports Configured.
        /// </summary>
        private bool checkCounterConfiguration;
        private int gateControl;
        private int specialGate;
        private int reload;
        private int bcdMode;
        private int countDirection;

        /// <summary>
        /// Status word filled by CStatus in Get7266CountValue and tested there for the underflow
        /// and overflow bits.
        /// </summary>
        private uint quadCounterStatus;

        /// <summary>
        /// Held for the whole of UpdateStatus, so two callers cannot interleave the reads and
        /// updates of previousIndex and ScanCount in the continuous-scan bookkeeping.
        /// </summary>
        protected object updateStatusLock = new object();

        /// <summary>
        /// Initialize a new instance of the CiDaqController class.
        /// </summary>
        /// <param name="deviceID"></param>
        public CiDaqController(int deviceID)
            : base(deviceID, GalsarenDaq.FunctionType.Ci) {
            // The stopwatch is shared by software pacing in BufferedScanLoopThread,
            // GetCounterMeasurement and the SingleIO frequency paths. It must exist before any of
            // them runs, because each of them resets or starts it.
            swPacerStopWatch = new Stopwatch();

            // Resources are scanned only when base construction reported no error. The later
            // settings in the constructor apply either way.
            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {

                for (int i = 0; i < resourceInfos.Length; i++) {
                    // The first CiChannel resource that belongs to this device decides
                    // firstCounterIndex. The loop stops there.
                    if (resourceInfos[i].type == GalsarenDaq.ResourceType.CiChannel &&
                        resourceInfos[i].deviceID == deviceID) {
                        // The two letters "Ci" are cut out of the resource name and the rest is
                        // parsed as an integer. For example, "Ci3" becomes "3" and then 3. The
                        // name must therefore contain "Ci" followed by digits only.
                        this.firstCounterIndex =
                            System.Convert.ToInt32(resourceInfos[i].name.Remove(resourceInfos[i].name.IndexOf("Ci"), 2));
                        break;
                    }
                }

                //Composite input devices support basic digital edge and level triggers.
                if (GalsarenDaq.IsCompositeInputDevice(deviceID)) {
                    // These flags let SetTrigger's basic digital edge and level triggers be used
                    // on composite input devices.
                    this.triggerInfo.basicDigitalEdgeTriggerSupport = true;
                    this.triggerInfo.basicDigitalLevelTriggerSupport = true;
                }
            }
            // Set without regard to ErrorCode. Pacing is then chosen later from
            // functionInfo.pacerSupport and pacerOverride.
            this.canUsePacer = true;

            // Set _supportsInternalHardwareMeasurements.
            if (DaqDevInfoApi.Instance.SupportsHardwareCounterMeasurements(deviceType)) {
                // Set only when the device information reports hardware counter measurements for
                // this device type. Otherwise the field keeps the value it already holds.
                this._supportsInternalHardwareMeasurements = true;
            }

            // Maps the counter's maximum count to a counter width. The int is cast to uint so that
            // a 32-bit maximum stored as int -1 compares equal to 4294967295. For example, 65535 =
            // 2^16 - 1 selects SixteenBits. Any other maximum leaves VirtualCounterSize unchanged.
            switch ((uint)FunctionInfo.maxCount) {
                case 65535:
                    VirtualCounterSize = VirtualCounterSize.SixteenBits;
                    break;

                case 16777215:
                    VirtualCounterSize = VirtualCounterSize.TwentyFourBits;
                    break;

                case 4294967295:
                    VirtualCounterSize = VirtualCounterSize.ThirtyTwoBits;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Processes CounterChannels prior to running a scan operation if the pacerOverride = true. 
        /// Otherwise CheckChannelList and ValidateChannelTypes are called.
        /// </summary>
        public override void ProcessChannels() {
            // An invalid channel list ends processing at once. No arrays are reallocated and the
            // base processing is skipped.
            if (!CheckChannelList()) {
                return;
            }

            // Clears any earlier error before the pacing limits and arrays are recomputed for the
            // current list.
            ErrorCode = 0;

            channelCount = channelInfoList.Count;

            // A hardware scan covers one contiguous range of counters, so the lowest and highest
            // channel numbers are found. For channels 2, 0 and 3, firstChannel is 0 and
            // lastChannel is 3, and the scan spans four counters, including counter 1, which was
            // not added.
            if (functionInfo.pacerSupport && (!this.pacerOverride)) {
                // Sentinel starting values that any real channel number replaces on the first
                // comparison.
                firstChannel = Int32.MaxValue;
                lastChannel = Int32.MinValue;

                for (int i = 0; i < channelInfoList.Count; i++) {
                    if (firstChannel > channelInfoList[i].Channel) {
                        firstChannel = channelInfoList[i].Channel;
                    }
                    if (lastChannel < channelInfoList[i].Channel) {
                        lastChannel = channelInfoList[i].Channel;
                    }
                }

                // Hardware pacing takes its rate limits from the device's hardware-paced range.
                // Start clamps the requested rate to these limits.
                maxScanRate = functionInfo.maxHWPacedRate;
                minScanRate = functionInfo.minHWPacedRate;
            }
            else {
                channelCount = channelInfoList.Count;

                // Software pacing, or a forced pacerOverride, uses the software-paced rate limits
                // instead.
                minScanRate = functionInfo.minSWPacedRate;
                maxScanRate = functionInfo.maxSWPacedRate;
            }

            // Fresh arrays are created on every call, so counts, encoder references and
            // measurement-time history from an earlier run never carry over into the new channel
            // list.
            m_previousTicks = new long[channelInfoList.Count];
            m_previousVirtualCount = new long[channelInfoList.Count];

            m_countingStarted = new bool[channelInfoList.Count];
            m_encoderAngleReference = new EncoderAngleReference[channelInfoList.Count];
            m_previousEncoderCount = new int[channelInfoList.Count];
            for (int i = 0; i < channelInfoList.Count; i++) {
                m_previousTicks[i] = 0;
                m_previousVirtualCount[i] = 0;
                m_countingStarted[i] = false;
                // Each encoder channel starts with its angle measured from zero. Get7266CountValue
                // switches the reference when the counter rolls over.
                m_encoderAngleReference[i] = EncoderAngleReference.FromZero;
                m_previousEncoderCount[i] = 0;
            }
            // New zeroed entries make the first CheckMeasurementTime call for each channel probe
            // the read time.
            m_previousMeasurementTime = new double[channelInfoList.Count];

            checkCounterConfiguration = true;

            // The mutex name depends only on the first channel's mask, so the list must not be
            // empty here. Mask 6 and all other masks produce distinct names for the same device
            // number.
            if (channelInfoList[0].Mask == 6) {
                taskMutex = new TaskMutex("GALSAREN-Daq CiScan Dev#" + deviceID.ToString(CultureInfo.InvariantCulture));
            } else {
                taskMutex = new TaskMutex("GALSAREN-Daq CioScan Dev#" + deviceID.ToString(CultureInfo.InvariantCulture));
            }

            // Base processing runs only after this class's state and mutex are ready.
            base.ProcessChannels();
        }

        public override void PostProcessChannels() {
            // Validates the scan counter configuration against the full list once channel
            // processing has finished.
            CheckScanCounterConfiguration(channelInfoList);
        }

        public override void Start(ref float scanRate, int numberOfScans) {
            // Start stops silently when the controller is not ready or the channel list is
            // invalid. Nothing is allocated and no mutex is taken.
            if (!OkToStart()) return;

            if (!CheckChannelList())
                return;

            // Without internal hardware measurement, a frequency or period sample takes a whole
            // MeasurementTime of counting in software, so the scan rate is capped at 1 / (2 *
            // MeasurementTime). For example, 0.1 s gives 5 scans per second, and a requested 10 is
            // lowered to 5 through the ref parameter.
            if (!CanDoInternalHardwareMeasurements) {
                if (counterMeasurement == CounterMeasurement.Frequency || counterMeasurement == CounterMeasurement.Period) {
                    // scanRate equals 1/sampleInterval, where sample interval must 
                    // be greater than twice the current measurement time for
                    // frequency or period.
                    maxScanRate = (float)(1d / (2.0d*channelInfoList[0].ExtendedCiInfo.MeasurementTime));
                    if (scanRate > maxScanRate) {
                        scanRate = maxScanRate;
                    }
                }
            }

            // Base start runs first. If it fails, the task mutex is never acquired.
            base.Start(ref scanRate, numberOfScans);
            if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
                return;

            // Failing to acquire the task mutex ends Start before any counter is touched.
            if (!AcquireTaskMutex(taskMutex)) {
                return;
            }

            // Frequency on a device without an internal composite counter always uses software
            // timing. pacerOverride is set on the controller, so later reads also take the
            // software branches. The rate becomes 1 / (2 * MeasurementTime), for example 2.5 for
            // 0.2 s.
            if (counterMeasurement == CounterMeasurement.Frequency && DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) != CompositeInputType.CompositeInputWithInternalCounter) {
                pacerOverride = true;
                scanRate = (float)(1d / (2d * channelInfoList[0].ExtendedCiInfo.MeasurementTime));
            }
            else {
                if (functionInfo.pacerSupport && (!this.pacerOverride)) {
                    // Clamps the requested rate into [minHWPacedRate, maxScanRate]. For example,
                    // with limits of 1 and 1000, a request of 5000 becomes 1000 and a request of
                    // 0.5 becomes 1.
                    this.scanRate = Math.Max(functionInfo.minHWPacedRate, Math.Min(scanRate, maxScanRate));
                }
                else {
                    this.scanRate = scanRate;
                }
            }

            // The device call needs an integer rate of at least 1. For example, 2.6 rounds to 3
            // and 0.4 rounds to 0, which is then raised to 1.
            daqScanRate = (int)Math.Max(Math.Round((double)this.scanRate), 1);

            // Set up the count information for up/down counters.
            m_maxVirtualCount = (long)Math.Pow(2, (double)VirtualCounterSize) - 1;
            m_virtualCount = new long[channelInfoList.Count];
            m_currentULCount = new int[channelInfoList.Count];
            m_previousULCount = new int[channelInfoList.Count];
            for (int i = 0; i < channelInfoList.Count; i++) {
                // Virtual counts start from each channel's InitialCount, and raw counts start at
                // zero. The first GetVirtualCount call therefore compares against zero.
                m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                m_previousULCount[i] = m_currentULCount[i] = 0;
            }

            // The same pacing test as in ProcessChannels decides between a device-timed background
            // scan and polling threads.
            if (functionInfo.pacerSupport && (!this.pacerOverride)) {
                // Scan counters using hardware timed acquisition.
                StartPacedCounter(daqScanRate, numberOfScans);
            }
            else {
                // Scan counters using software timed acquisition.
                StartNonPacedCounter(daqScanRate, numberOfScans);
            }

            // On a failed start, Status is set to Error and the mutex is released, so a later
            // Start can acquire it again. initialized becomes true only when the start succeeded.
            if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                Status = GalsarenDaq.Status.Error;
                ReleaseTaskMutex(taskMutex);
                return;
            }

            initialized = true;
        }
        /// <summary>
        /// Starts software-timed acquisition. It sizes the buffers, loads each counter on devices
        /// without an internal composite counter, and then starts either the counting threads or
        /// the measurement thread, depending on the first matching channel type.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected void StartNonPacedCounter(int scanRate, int numberOfScans) {
            bool evenValueCounterExists = false;
            bool frequencyMeasurementExists = false;

            // Resets the previousULCount field. This field is separate from the m_previousULCount
            // array that the readers use.
            previousULCount = new int[channelCount];

            //If number of scans is 0, set the scan to continuous
            if (numberOfScans == 0) {
                // A continuous scan gets a ring of nonPacedSampleSize scans. A finite scan gets
                // exactly its own size: for example, 100 scans of 3 channels give 300 slots.
                totalCount = nonPacedSampleSize * channelCount;
                m_finiteScan = false;
            }
            else {
                totalCount = numberOfScans * channelCount;
                m_finiteScan = true;
            }

            // NonBuffered mode keeps only the latest value of each channel in per-channel transfer
            // arrays. Buffered mode keeps a history in the ring, with both indexes reset to its
            // start.
            if (m_softwarePacingMode == SoftwarePacingMode.NonBuffered) {
                dataBufferInXfer = new float[channelCount];
                countValueInit = new long[channelCount];
                countValueStore = new long[channelCount];
            }
            else {
                swPacedCounterBuffer = new double[totalCount];
                swPacedWriteIndex = 0;
                swPacedReadIndex = 0;
            }

            // Counters are prepared before any thread starts: encoder channels load their initial
            // position, and other channels are loaded with maxCount. The first failure returns
            // immediately, before TaskRunning is set, and a timeout is reported with the more
            // specific load-counter code.
            if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) != CompositeInputType.CompositeInputWithInternalCounter) {
                for (int i = 0; i < channelCount; i++) {
                    // Load each counter before the scans start.
                    if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                        ErrorCode = LoadEncoderInitialPosition(channelInfoList[i]);
                    }
                    else {
                        LoadCounter(channelInfoList[i].Channel, functionInfo.maxCount);
                    }
                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.TimedOut) {
                            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.TimedOut_LoadCounter;
                        }
                        return;
                    }
                }
            }

            // The first channel that matches either kind decides the thread type for the whole
            // list. For [Period, CountEdges], Period is found first, so only the measurement
            // thread runs.
            foreach (GalsarenDaq.ChannelInfo ci in ChannelInfoList) {
                if (ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges || ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                    // If there is a counter measure an even value before starting (Counter, QuadCounter or Encoder)
                    evenValueCounterExists = true;
                    break;
                }
                else if (ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency ||
                    ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                    m_measurementCount = 0;
                    frequencyMeasurementExists = true;
                    break;
                } 
            }

            // The integer rate is stored here. BufferedScanLoopThread later reads it back as its
            // scan rate.
            this.scanRate = scanRate;
            // TaskRunning must be true before the threads start, because every loop exits as soon
            // as it reads false.
            TaskRunning = true;

            scanStartTime = Utility.GetCurrentTime();

            // Counting channels are polled once per scan period: swPacerTargetTime is in
            // milliseconds, so 50 scans per second gives 20 ms. Unless overridden, the pacer sleep
            // is half a period, 1000 / (50 * 2) = 10 ms, and never less than 1 ms.
            if (evenValueCounterExists) {
                previousSwPacerTicks = 0;
                swPacerTargetTime = 1000.0 / scanRate;
                swPacerStopWatch.Reset();

                if (!this.pacerThreadSleepTimeOverride) {
                    pacerThreadSleepTime = (int)Math.Max(1, 1000.0f / (scanRate * 2));
                }

                // Buffered mode needs only its own loop thread, which does its own timing.
                // Non-buffered mode starts a loop thread together with a separate pacer thread.
                if (m_softwarePacingMode == SoftwarePacingMode.Buffered) {
                    scanLoop = new Thread(BufferedScanLoopThread);
                    scanLoop.Start();
                }
                else {
                    scanLoop = new Thread(NonBufferedScanLoopThread);
                    scanPacer = new Thread(ScanPacerThread);

                    scanLoop.Start();
                    scanPacer.Start();
                }
            }
            else if (frequencyMeasurementExists) {
                // The wait handle is reset before the thread exists, so the WaitOne below cannot
                // pass on a signal left over from an earlier run.
                _measurementLoopWaitHandle.Reset();

                // MeasurementLoopThread always writes into swPacedCounterBuffer, so the
                // non-buffered mode also needs that ring on this path.
                if (m_softwarePacingMode == SoftwarePacingMode.NonBuffered) {
                    swPacedCounterBuffer = new double[totalCount];
                    swPacedWriteIndex = 0;
                    swPacedReadIndex = 0;
                }

                previousSwPacerTicks = 0;
                // For frequency and period, each software sample lasts the first channel's
                // MeasurementTime, converted to milliseconds: 0.5 s gives 500.
                swPacerTargetTime = 1000.0 * channelInfoList[0].ExtendedCiInfo.MeasurementTime;
                swPacerStopWatch.Reset();

                m_measurementThread = new Thread(MeasurementLoopThread);
                m_measurementThread.Start();

                // Blocks the starting thread until MeasurementLoopThread has set Status to
                // Running.
                _measurementLoopWaitHandle.WaitOne();

            }
        }

        /// <summary>
        /// Prepares one counter for software-paced counting. It finds the channel by counter
        /// number, applies the configuration call for that channel's mask, and then confirms the
        /// load with a read for channels that are not encoders.
        /// </summary>
        protected void LoadCounter(int counterNumber, int loadValue) {
            int curCount = 0;
            // Resets the previousULCount field on every load. This is separate from the
            // m_previousULCount entry passed to WaitForLoadValue below.
            previousULCount = new int[channelCount];

            // Identify the channel info corresponding to the counter (i.e., record the corresponding index into the channelInfoList)
            int counterIndex = 0;
            // Finds the list position of the counter number. If nothing matches, counterIndex
            // stays 0 and the channelInfo field keeps whatever it held before.
            for (int x = 0; x < channelInfoList.Count; x++) {
                if (channelInfoList[x].Channel == counterNumber) {
                    channelInfo = ChannelInfoList[x];
                    counterIndex = x;
                    break;
                }
            }

            if (channelInfo.Mask == 2) // Counter/Timer (9513)
            {
                // The fifth argument is ((Channel - 1) % 5) + 1, which folds channel numbers into
                // 1..5. For example, channel 7 gives (6 % 5) + 1 = 2, and channels 1 to 5 map to
                // themselves.
                ErrorCode = ulSynchronizer.Config9513(deviceID, channelInfo.Channel, gateControl, (int)channelInfo.ExtendedCiInfo.EdgeDetection, ((channelInfo.Channel - 1) % 5) + 1, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl);
                if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    // Read the counter, and then load
                    ulSynchronizer.CIn(deviceID, channelInfo.Channel, ref curCount);
                    ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfo.Channel, (uint)loadValue);
                }
            }
            else if (channelInfo.Mask == 1) // 8254
            {
                // On this mask the read happens before configuration. The load follows only if
                // configuration succeeded.
                ulSynchronizer.CIn(deviceID, channelInfo.Channel, ref curCount);
                ErrorCode = ulSynchronizer.Config8254(deviceID, channelInfo.Channel);
                if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfo.Channel, (uint)loadValue);
                }
            }
            else if (channelInfo.Mask == 5) // 82C54
            {
                // This mask always loads 0. The caller's loadValue is replaced.
                loadValue = 0;
                ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfo.Channel, (uint)loadValue);
            }
            else if (channelInfo.Mask == 6) // USB CTR05
            {
                loadValue = 0;
                // This mask clears the counter instead of loading a value.
                ErrorCode = ulSynchronizer.CClear(deviceID, channelInfo.Channel);
            }
            else if (channelInfo.Mask == 4) // 7266
            {
                // Configure the counter and clear
                ConfigureQuadCounterForQuadratureDecoding(counterIndex);
            }

            // Encoder channels skip the confirmation read. For the others, Configured is set when
            // WaitForLoadValue reports success. The local initialized here hides the field of the
            // same name.
            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors &&
                channelInfo.ExtendedCiInfo.MeasurementType != CounterMeasurement.Encoder) {
                bool initialized = WaitForLoadValue(channelInfoList[counterIndex], curCount, ref m_previousULCount[counterIndex], out m_currentULCount[counterIndex]);
                if (initialized) {
                    channelInfoList[counterIndex].ExtendedCiInfo.Configured = true;
                }
            }
        }

        /// <summary>
        /// Starts a device-timed background counter scan. It sizes and allocates the 32-bit buffer,
        /// configures each counter for scanning, applies the trigger and clock options, and starts
        /// CiScan. On success it records the timing baselines that the readers advance.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected void StartPacedCounter(int scanRate, int numberOfScans) {
            this.usingPacer = true;
            GalsarenDaq.Status status = GalsarenDaq.Status.Idle;
            // A hardware scan reads every counter from firstChannel to lastChannel, so each scan
            // holds groupSize samples, even for counters that were never added.
            int groupSize = lastChannel - firstChannel + 1;
            if (numberOfScans > 0) {
                options = GalsarenDaq.Options.Background;
                // For a finite scan, the buffer holds exactly numberOfScans * groupSize samples.
                // For example, 100 scans over counters 0 to 3 give 400.
                totalCount = numberOfScans * groupSize;
            } else {
                options = GalsarenDaq.Options.Background | GalsarenDaq.Options.Continuous;
                // For a continuous scan, the buffer is built from whole packets. For example, with
                // daqScanRate 1000, minBufferSize 256, packetSize 32 and groupSize 2, channelSize
                // is ceil(1000 / 64) = 16, and totalCount is 32 * (16 * 64) = 32768.
                int channelSize;
                if (daqScanRate <= functionInfo.minBufferSize) {
                    channelSize = (int)Math.Ceiling(functionInfo.minBufferSize / ((float)functionInfo.packetSize * groupSize));
                } else {
                    channelSize = (int)Math.Ceiling(daqScanRate / ((float)functionInfo.packetSize * groupSize));
                }
                //Set up a continuous scan.
                totalCount = CountUpDown * (channelSize * (functionInfo.packetSize * groupSize));
                // Doubles the buffer until it holds at least two seconds of samples (2 * scanRate
                // * channelCount). With 1000 scans per second and 2 channels, it must reach 4000,
                // which 32768 already does.
                while (totalCount < 2 * scanRate * channelCount) {
                    totalCount *= 2;
                }
            }

            // Any background operation still running on this function is stopped before the buffer
            // of totalCount 32-bit samples is allocated.
            ulSynchronizer.StopBackground(deviceID, functionType);
            memory.Allocate32(totalCount);

            int quadAMChannels = 0;
            int countTypes = 0;
            foreach (GalsarenDaq.ChannelInfo ci in channelInfoList) {
                if (ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                    countTypes++;
                }
                if (ci.ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                    quadAMChannels++;
                }
            }

            // Configures the channels in order and stops at the first error. CiScan is then
            // skipped by the error check below.
            for (int i = 0; i < channelInfoList.Count && ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors; i++) {
                bool valueAfterStart = false;
                if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                    // Every encoder channel reconfigures the whole list for quadrature decoding,
                    // then loads its own initial position.
                    ConfigureScanCountersForQuadratureDecoding(channelInfoList);
                    ErrorCode = LoadEncoderInitialPosition(channelInfoList[i]);
                } 
                else {
                    // A composite input device with an internal counter, counting edges without
                    // recycle or a range limit, gets a range limit turned on with a maximum of
                    // 2^32 - 1 = 4294967295. The change is written into the channel's own settings
                    // and stays there.
                    valueAfterStart = (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter && channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges && !channelInfoList[i].ExtendedCiInfo.Recycle && !channelInfoList[i].ExtendedCiInfo.RangeLimitOn);

                    if (valueAfterStart) {
                        channelInfoList[i].ExtendedCiInfo.RangeLimitOn = true;
                        channelInfoList[i].ExtendedCiInfo.MaxLimitReg = System.Convert.ToUInt64((Math.Pow(2, 32) - 1));
                    }

                    uint counterExtendedConfig = 0;
                    // The extended scan configuration is computed only on devices that can measure
                    // internally. Other devices are configured with mode 0.
                    if (CanDoInternalHardwareMeasurements) {
                        counterExtendedConfig = GetScanCounterConfigMode(channelInfoList[i].ExtendedCiInfo);
                    }
                    ErrorCode = ulSynchronizer.CConfigScan(deviceID, (short)channelInfoList[i].Channel, (int)counterExtendedConfig, (int)channelInfoList[i].ExtendedCiInfo.DebounceTime, (int)channelInfoList[i].ExtendedCiInfo.DebounceMode,
                        (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, (int)channelInfoList[i].ExtendedCiInfo.MeasurementTickSize, channelInfoList[i].ExtendedCiInfo.MapChannel);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors && DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter) { // Composite input counters
                        // On composite counters, five 32-bit loads follow. Each value is written
                        // to a register number formed by adding the channel to a fixed base that
                        // is paired with it, and the initial count is written to the channel
                        // number itself. The return values of these loads are not checked.
                        CbwApi.Instance.CLoad32(deviceID, 900 + channelInfoList[i].Channel, (uint)channelInfoList[i].ExtendedCiInfo.MinLimitReg);
                            CbwApi.Instance.CLoad32(deviceID, 1000 + channelInfoList[i].Channel, (uint)channelInfoList[i].ExtendedCiInfo.MaxLimitReg);
                            CbwApi.Instance.CLoad32(deviceID, 1100 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.OutputVal0Reg);
                            CbwApi.Instance.CLoad32(deviceID, 1200 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.OutputVal1Reg);
                            CbwApi.Instance.CLoad32(deviceID, channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.InitialCount);

                        // A non-zero initial count starts the scan with the NoClear option. A zero
                        // initial count leaves the options as they are.
                        if (channelInfoList[i].ExtendedCiInfo.InitialCount != 0) {
                            options |= GalsarenDaq.Options.NoClear;
                        }
                    }
                }
            }

            // Any configured basic trigger turns on ExtTrigger. If SetTrigger fails, its error
            // skips CiScan below.
            if (m_basicTrigger.Type != BasicTriggerType.None) {
                ErrorCode = SetTrigger();
                options |= GalsarenDaq.Options.ExtTrigger;
            }

            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                if (externalClock) {
                    options |= GalsarenDaq.Options.ExtClock;
                }
                // The scan is tried first with 32-bit counter data. Any error causes one retry
                // without that flag. daqScanRate is passed by reference and holds the rate the
                // device call leaves in it.
                ErrorCode = ulSynchronizer.CiScan(deviceID, firstChannel, lastChannel, totalCount, ref daqScanRate, memory.Handle, options | GalsarenDaq.Options.Ctr32Bit);
                if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    ErrorCode = ulSynchronizer.CiScan(deviceID, firstChannel, lastChannel, totalCount, ref daqScanRate, memory.Handle, options);
                }
            }

            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                // Sample time is kept in seconds: DateTime ticks are 100 ns, so dividing by
                // 10,000,000 gives seconds, shifted by lvDateTimeSeconds. Each scan read adds
                // m_intervalTicks = 1 / daqScanRate, for example 0.01 s at 100 scans per second.
                scanStartTime = Utility.GetCurrentTime();

                m_sampleScanTime = (decimal)System.DateTime.Now.Ticks / 10000000;
                m_sampleScanTime -= lvDateTimeSeconds;

                m_intervalTicks = (1.0d / daqScanRate);
                m_lastScanTime = m_sampleScanTime;

                scanRate = daqScanRate;

                // The first status read seeds previousIndex, so UpdateStatus counts continuous
                // progress from the index at start.
                ErrorCode = ulSynchronizer.GetStatus(deviceID, ref status, ref currentCount, ref currentIndex, functionType);
                Status = status;
                previousIndex = currentIndex;
                TaskRunning = true;
            }

            // Automatic status polling starts only when AutoStatus is set, whether or not the scan
            // started.
            if (AutoStatus) {
                StartAutoStatus();
            }
        }

        /// <summary>
        /// Configures one quadrature counter from the channel's decoding type and Z-index mode,
        /// then loads 0 into the counter address taddress + counter - 1. For example, counter 2
        /// uses address 602. The load happens only if configuration succeeded.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected void ConfigureQuadCounterForQuadratureDecoding(int index) {
            int porta = 0;
            int portb = 2;
            int load = 1;

            int caddress = 0;
            int taddress = 601; //based on the assumption that the encoder programed to default board address;
            int reset = 1;
            int counter = channelInfoList[index].Channel;
            ZIndexMode zIndex = channelInfoList[index].ExtendedCiInfo.ZIndexMode;
            // The encoding mode is 2 raised to the numeric DecodingType: 0 gives 1, 1 gives 2 and
            // 2 gives 4.
            int encodingMode = (int)(Math.Pow(2, (int)channelInfoList[index].ExtendedCiInfo.DecodingType));

            // Maps ZIndexMode to the reset argument: Ignore gives 0, LatchCounter gives 2 and
            // ResetCounter gives 3. Any other mode keeps the starting value of 1.
            if (zIndex == ZIndexMode.Ignore) {
                reset = 0;
            }
            else if (zIndex == ZIndexMode.LatchCounter) {
                reset = 2;
            }
            else if (zIndex == ZIndexMode.ResetCounter) {
                reset = 3;
            }

            ErrorCode = ulSynchronizer.Config7266(deviceID, counter, encodingMode, porta, portb, reset, 0, load, caddress);
            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                ErrorCode = ulSynchronizer.CLoad(deviceID, taddress + counter - 1, 0);
            }
        }

        /// <summary>
        /// Returns one measurement for a list index. If the device measures internally, one read is
        /// scaled by tick size and units. Otherwise the counter is sampled repeatedly for
        /// MeasurementTime, wraps are counted, a virtual count is formed and, for rate units,
        /// divided by elapsed seconds. If ErrorCode is already set on entry, it returns 0 at once.
        /// timeOut arrives in milliseconds, and a value of zero or less disables it.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected double GetCounterMeasurement(int channelInfoListIndex, double timeOut, ref bool timedOut) {
            int preLoadCount = 0;
            int postLoadCount = 0;
            uint virtualCount = 0;
            double measurement = 0;
            CounterMeasurement measurementType = channelInfoList[channelInfoListIndex].ExtendedCiInfo.MeasurementType;
            FrequencyUnits frequencyUnits = channelInfoList[channelInfoListIndex].ExtendedCiInfo.FrequencyUnits;
            PeriodUnits periodUnits = channelInfoList[channelInfoListIndex].ExtendedCiInfo.PeriodUnits;

            if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                long sw_ticks;
                double elapsedTime = 0.0;
                timedOut = false;
                // Converts the timeout from milliseconds to seconds to match elapsedTime.
                timeOut = timeOut / 1000.0;

                // Starting at maxCount means the first sample can never count as a wrap, because
                // no reading is larger than the counter's maximum.
                int currentUlCount = functionInfo.maxCount;
                int extraWrapAroundCount = 0;

                swPacerStopWatch.Start();

                if (this.CanDoInternalHardwareMeasurements) {
                    // The CI card can do the measurments internally.
                    Int64 val = 0;
                    Int32 val32 = 0;
                    Stopwatch frequencyStopWatch = new Stopwatch();
                    frequencyStopWatch.Reset();
                    frequencyStopWatch.Start();
                    // The listed device types are read with a 64-bit call. All others use a 32-bit
                    // read that is widened into val.
                    if (deviceType == DaqDeviceId.CioCtr10 || deviceType == DaqDeviceId.CioCtr20)
                        ErrorCode = ulSynchronizer.CIn64(deviceID, channelInfoList[channelInfoListIndex].Channel, ref val);
                    else {
                        ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[channelInfoListIndex].Channel, ref val32);
                        val = val32;
                    }

                    // A failed read returns 0 and leaves the failure in ErrorCode for the caller.
                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        return 0;
                    }

                    switch (measurementType) {
                        case CounterMeasurement.Frequency: {
                            // val counts ticks of one input period, so the interval in seconds is
                            // val * tickSize and the rate is its inverse. For example, 48000 ticks
                            // of 20.83 ns is about 0.001 s, giving 1000 Hz. The KHz and MHz cases
                            // multiply the interval by 1000 or 1000000, which scales the inverse
                            // down.
                            measurement = val;

                            double tickSize = GetTickSize(channelInfoList[channelInfoListIndex]);

                            switch (channelInfoList[channelInfoListIndex].ExtendedCiInfo.FrequencyUnits) {
                                case FrequencyUnits.Hz:
                                    measurement = tickSize * measurement;
                                    return (1.0 / measurement); // freq = (1/(interval in sec.)
                                case FrequencyUnits.KHz:
                                    measurement = 1000.0 * (tickSize * measurement);
                                    return (1.0 / measurement);
                                case FrequencyUnits.MHz:
                                    measurement = 1000000.0 * (tickSize * measurement);
                                    return (1.0 / measurement);
                                case FrequencyUnits.Ticks:
                                    return measurement;
                                default:
                                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidFrequencyUnits;
                                    break;
                            }
                            break;
                        }
                        case CounterMeasurement.Period: {
                            // Period needs no inversion: ticks * tickSize gives seconds, then it
                            // is scaled by 1000 or 1000000 for milliseconds or microseconds. Ticks
                            // returns the raw reading.
                            measurement = val;
                            double tickSize = GetTickSize(channelInfoList[channelInfoListIndex]);

                            switch (channelInfoList[channelInfoListIndex].ExtendedCiInfo.PeriodUnits) {
                                case PeriodUnits.Seconds:
                                    return tickSize * measurement;
                                case PeriodUnits.MilliSeconds:
                                    return 1000.0 * (tickSize * measurement);
                                case PeriodUnits.MicroSeconds:
                                    return 1000000.0 * (tickSize * measurement);
                                case PeriodUnits.Ticks:
                                    return measurement;
                                default:
                                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidPeriodUnits;
                                    break;
                            }
                            break;
                        }
                        case CounterMeasurement.PulseWidth: {
                            // Pulse width and the timing case below convert the same way as
                            // period, each with its own unit enum and error code.
                            measurement = val;
                            double tickSize = GetTickSize(channelInfoList[channelInfoListIndex]);

                            switch (channelInfoList[channelInfoListIndex].ExtendedCiInfo.PulseWidthUnits) {
                                case PulseWidthUnits.Seconds:
                                    return tickSize * measurement;
                                case PulseWidthUnits.MilliSeconds:
                                    return 1000.0 * (tickSize * measurement);
                                case PulseWidthUnits.MicroSeconds:
                                    return 1000000.0 * (tickSize * measurement);
                                case PulseWidthUnits.Ticks:
                                    return measurement;
                                default:
                                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidPulseWidthUnits;
                                    break;
                            }
                            break;
                        }
                        case CounterMeasurement.Timing: {
                            measurement = val;
                            double tickSize = GetTickSize(channelInfoList[channelInfoListIndex]);

                            switch (channelInfoList[channelInfoListIndex].ExtendedCiInfo.TimingModeUnits) {
                                case TimingModeUnits.Seconds:
                                    return tickSize * measurement;
                                case TimingModeUnits.MilliSeconds:
                                    return 1000.0 * (tickSize * measurement);
                                case TimingModeUnits.MicroSeconds:
                                    return 1000000.0 * (tickSize * measurement);
                                case TimingModeUnits.Ticks:
                                    return measurement;
                                default:
                                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidTimingModeUnits;
                                    break;
                            }
                            break;
                        }
                        case CounterMeasurement.Encoder: {
                            // A negative tick reading is moved into the positive range. It adds
                            // PulsesPerRevolution when the Z index resets the counter, and
                            // maxCount otherwise. For example, -5 with 1024 pulses per revolution
                            // becomes 1019. Other units go through GetEncoderAngle with the
                            // channel's current angle reference.
                            if (channelInfoList[channelInfoListIndex].ExtendedCiInfo.EncoderUnits == EncoderUnits.Ticks) {
                                if (val < 0) {
                                    if (channelInfoList[channelInfoListIndex].ExtendedCiInfo.ZIndexMode == ZIndexMode.ResetCounter)
                                    val += (uint)channelInfoList[channelInfoListIndex].ExtendedCiInfo.PulsesPerRevolution;
                                    else val += (uint)functionInfo.maxCount;
                                }
                                measurement = val;
                            }
                            else {
                                // The angle is computed from val, the value read from the
                                // counter.
                                measurement = GetEncoderAngle(channelInfoList[channelInfoListIndex],m_encoderAngleReference[channelInfoListIndex], (int)val);
                            }
                            return measurement;
                        }
                        // Edge counting is not measured here. It sets InvalidMeasurementType and
                        // falls through to return 0.
                        case CounterMeasurement.CountEdges:
                        default: {
                            // Should never get here.
                            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.InvalidMeasurementType;
                            break;
                        }
                    }

                }
                else {
                    // Software path. It takes a first reading before the sampling loop; both the
                    // delta and the wraps are measured from this value.
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[channelInfoListIndex].Channel, ref preLoadCount);

                    do {
                        // Elapsed time since previousSwPacerTicks. BufferedScanLoopThread
                        // multiplies stopWatchResolution * ticks by 1000 to get milliseconds, so
                        // this value is in seconds, matching MeasurementTime.
                        sw_ticks = swPacerStopWatch.ElapsedTicks - previousSwPacerTicks;
                        elapsedTime = stopWatchResolution * sw_ticks;

                        ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[channelInfoListIndex].Channel, ref postLoadCount);

                        // A jump upward of more than half the range between two samples is counted
                        // as one wrap. For a 16-bit counter, going from 100 to 65400 rises by
                        // 65300, which is more than 32767, so one wrap is counted. Only upward
                        // jumps are detected.
                        if (postLoadCount > currentUlCount && (postLoadCount - currentUlCount) > ((uint)functionInfo.maxCount / 2)) {
                            ++extraWrapAroundCount;
                        }
                        currentUlCount = postLoadCount;

                        // A positive timeout that has passed ends sampling early with whatever
                        // count has been gathered.
                        if (timeOut > 0 && elapsedTime > timeOut) {
                            break;
                        }

                        //Wait for 1/10 of the intended measurement time
                        Thread.Sleep((int)(channelInfoList[channelInfoListIndex].ExtendedCiInfo.MeasurementTime / 10.0) * 1000);
                    } while (elapsedTime < channelInfoList[channelInfoListIndex].ExtendedCiInfo.MeasurementTime);

                    swPacerStopWatch.Stop();

                    if (elapsedTime > timeOut) {
                        timedOut = true;
                    }

                    // The next call measures its elapsed time from this stop point.
                    previousSwPacerTicks = swPacerStopWatch.ElapsedTicks;

                    // The (wraps - 1) * max term cancels the added max when no wrap occurred.
                    // Counting up with max 65535, pre 1000 and post 1500 gives 64535 - 65535 +
                    // 1500 = 500. With pre 65000, one wrap and post 500, it gives 535 + 0 + 500 =
                    // 1035. Counting down uses pre - post in the same way.
                    if (functionInfo.countUp) {
                        virtualCount =
                            (uint)((uint)functionInfo.maxCount - preLoadCount +
                                    (extraWrapAroundCount - 1) * (uint)functionInfo.maxCount + postLoadCount);
                    }
                    else {
                        virtualCount =
                            (uint)(preLoadCount + (extraWrapAroundCount - 1) * (uint)functionInfo.maxCount +
                                    ((uint)functionInfo.maxCount - postLoadCount));
                    }

                    // Hz and every time-based period unit return counts per second. MeasurePeriod
                    // later turns that rate into a period. All other units return the raw virtual
                    // count.
                    if ((measurementType == CounterMeasurement.Frequency && frequencyUnits == FrequencyUnits.Hz) ||
                        (measurementType == CounterMeasurement.Period && periodUnits == PeriodUnits.Seconds) ||
                        (measurementType == CounterMeasurement.Period && periodUnits == PeriodUnits.MilliSeconds) ||
                        (measurementType == CounterMeasurement.Period && periodUnits == PeriodUnits.MicroSeconds)) {
                        measurement = (Math.Abs(virtualCount) / elapsedTime);
                    }
                    else {
                        measurement = virtualCount; //ticks
                    }
                }
            }
            return measurement;
        }

        /// <summary>
        /// Period on devices without an internal composite counter is the inverse of the measured
        /// rate. For example, 250 counts per second gives 0.004 s, and the milliseconds case
        /// multiplies that to 4. Ticks returns the count unchanged. Composite devices return
        /// GetCounterMeasurement directly, and its internal path already applies the period units.
        /// Every call passes -1, so no timeout applies.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected double MeasurePeriod(int channelInfoListIndex) {
            bool timedOut = false;

            if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) != CompositeInputType.CompositeInputWithInternalCounter) {
                // Not a composite device, we measure frequency then calculate.
                if (channelInfoList[channelInfoListIndex].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds) {
                    return (1 / GetCounterMeasurement(channelInfoListIndex, -1, ref timedOut));
                }
                else if (channelInfoList[channelInfoListIndex].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds) {
                    return 1000.0 * (1 / GetCounterMeasurement(channelInfoListIndex, -1, ref timedOut));
                }
                else if (channelInfoList[channelInfoListIndex].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds) {
                    return 1000000.0 * (1 / GetCounterMeasurement(channelInfoListIndex, -1, ref timedOut));
                }
                else {
                    return GetCounterMeasurement(channelInfoListIndex, -1, ref timedOut);
                }
            }

            // Composite device, the measurement is done internally.
            return GetCounterMeasurement(channelInfoListIndex, -1, ref timedOut);
        }

        /// <summary>
        /// Stops a CiDaqController's running scan, if there is one.
        /// </summary>
        public override void Stop() {
            // stop any one-value measurements.
            checkCounterConfiguration = true;
            // Every channel loses Configured and OutputOn, so the next SingleIO reconfigures it.
            // Each counter is reconfigured with mode 0 through a direct library call whose result
            // is not checked.
            foreach (GalsarenDaq.ChannelInfo ci in this.channelInfoList) {
                ci.ExtendedCiInfo.Configured = false;
                ci.ExtendedCiInfo.OutputOn = false;

                // Set the counter back to a default zero count.
                CbwApi.Instance.CConfigScan(deviceID, ci.Channel, 0, (int)ci.ExtendedCiInfo.DebounceTime, (int)ci.ExtendedCiInfo.DebounceMode,
                    (int)ci.ExtendedCiInfo.EdgeDetection, (int)ci.ExtendedCiInfo.MeasurementTickSize, ci.ExtendedCiInfo.MapChannel);
            }
            // stop any scan operation.
            if (TaskRunning) {
                // TaskRunning is cleared first so that the software loops, which test it on every
                // pass, stop writing.
                TaskRunning = false;
                base.Stop();
                // For hardware scans, the background operation is stopped, through the
                // synchronizer or directly as synchronizeULCalls selects. Status is then polled
                // until it leaves Running. If the stop reported a dead-device error, Idle is
                // forced instead of polling, so the loop cannot spin forever.
                if (functionInfo.pacerSupport && !this.pacerOverride) {
                    GalsarenDaq.Status status = GalsarenDaq.Status.Idle;
                    int curCount = 0;
                    int curIndex = 0;
                    int retVal = 0;
                    if (synchronizeULCalls) {
                        retVal = ulSynchronizer.StopBackground(deviceID, functionType);
                    } else {
                        retVal = CbwApi.Instance.StopIOBackground(deviceID, (int)functionType);
                    }
                    while (Status == GalsarenDaq.Status.Running) {
                        if (IsDeadDeviceErrorCode(retVal)) // Hardware is gone.
                        {
                            status = GalsarenDaq.Status.Idle;
                        } else if (synchronizeULCalls) {
                            ulSynchronizer.GetStatus(deviceID, ref status, ref curCount, ref curIndex, functionType);
                        } else {
                            CbwApi.Instance.GetIOStatus(deviceID, ref status, ref curCount, ref curIndex, (int)functionType);
                        }
                        Status = status;
                    }
                    // A failed stop call marks the controller as Error, even though the polling
                    // loop ended.
                    if (retVal != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        Status = GalsarenDaq.Status.Error;
                    }
                } else {
                    // On the software path, Stop waits for the measurement thread to see
                    // TaskRunning false and return before reporting Idle.
                    if (m_measurementThread != null)
                        m_measurementThread.Join();
                    Status = GalsarenDaq.Status.Idle;
                }
            }
            // The task mutex is released even when no task was running.
            ReleaseTaskMutex(taskMutex);
        }

        /// <summary>
        /// Finite scans release the task mutex here when they finish on their own.
        /// </summary>
        protected override void ReleaseResourcesForFiniteScan() {
            //This is done for continuous scans in Stop() above.
            ReleaseTaskMutex(taskMutex);
        }

        public override void UpdateStatus() {
            // If the channel list is invalid, UpdateStatus returns without calling the base
            // update.
            lock (updateStatusLock) {
                if (!CheckChannelList()) {
                    return;
                }

                // A stored error always turns Status into Error, and the device is not queried.
                if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    Status = GalsarenDaq.Status.Error;

                } else if (functionInfo.pacerSupport && !this.pacerOverride) {
                    GalsarenDaq.Status status = GalsarenDaq.Status.Idle;
                    int scanIndex;

                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        // Reads the device status. This fills currentCount, the total samples
                        // acquired, and currentIndex, the last buffer position written.
                        ErrorCode = ulSynchronizer.GetStatus(deviceID, ref status, ref currentCount, ref currentIndex, functionType);
                        Status = status;
                    } else if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.PrematureStop) {
                        ulSynchronizer.GetStatus(deviceID, ref status, ref currentCount, ref currentIndex, functionType);
                        Status = status;
                    }

                    // The local scanIndex here is the number of counters in one scan, not the
                    // field of the same name that tracks the read position.
                    scanIndex = lastChannel - firstChannel + 1;

                    // For a finite scan, the count is samples divided by counters per scan. When
                    // idle without errors, it is capped at totalCount. For example, 402 samples
                    // against a target of 400 over 4 counters gives 100 scans.
                    if ((options & GalsarenDaq.Options.Continuous) == 0) {
                        if (Status == GalsarenDaq.Status.Idle && ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            ScanCount = Math.Min(totalCount, currentCount) / scanIndex;
                        } else {
                            ScanCount = currentCount / scanIndex;
                        }
                    } else {
                        if (currentIndex != previousIndex) {
                            if (!scanPostSync && currentIndex != -1) {
                                // In a continuous scan, index movement is turned into scans. A
                                // first index of 7 over 4 counters adds 7 / 4 + 1 = 2. A wrap from
                                // 32760 to 8 in a buffer of 32768 adds (8 - 32760 + 32768) / 4 =
                                // 4. A pending scanPostSync skips one update and clears itself.
                                if (previousIndex == -1) {
                                    ScanCount += (currentIndex / scanIndex + 1);
                                } else if (currentIndex < previousIndex) {
                                    ScanCount += (currentIndex - previousIndex + totalCount) / scanIndex;
                                } else {
                                    ScanCount += (currentIndex - previousIndex) / scanIndex;
                                }
                            } else {
                                scanPostSync = false;
                            }
                            previousIndex = currentIndex;
                        }
                    }

                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        Status = GalsarenDaq.Status.Error;
                    }


                } else if (m_softwarePacingMode == SoftwarePacingMode.NonBuffered) {
                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        Status = GalsarenDaq.Status.Error;
                    } else {
                        // Non-buffered software scans report Running exactly while TaskRunning is
                        // true.
                        Status = TaskRunning ? GalsarenDaq.Status.Running : GalsarenDaq.Status.Idle;
                    }

                }

                // The base update runs last, still under the lock.
                base.UpdateStatus();
            }
        }


        /// <summary>
        /// unsafe method for retrieving the Counter measurement results, copies the data from the memory area(.Net or Win32) into the scanData array.
        /// </summary>
        /// <param name="scanData">scanData where counter measurements are copied</param>
        /// <param name="bufferOverrun">a flag set when data is read faster than it is captured. Is used to peek if any error occurred while capturing data.</param>
        public override unsafe void GetNextScanData(float[] scanData, ref bool bufferOverrun) {
            // The hardware buffer is read as signed 32-bit samples. The scanIndex field is the
            // read position in samples and returns to 0 at totalCount. Each call consumes one
            // sample per channel.
            if (functionInfo.pacerSupport && !this.pacerOverride) {
                int* signedIntArrayPtr = (int*)memory.Handle;
                int scanDataIndex = 0;
                int measurement;
                if (counterMeasurement == CounterMeasurement.Frequency) {
                    for (int i = 0; i < channelCount; i++) {
                        if (scanIndex >= channelCount) {
                            // A frequency sample is the count gained since the same channel in the
                            // previous scan, found channelCount slots earlier. At 100 scans per
                            // second, 20 counts gives 2000 Hz. While scanIndex is less than
                            // channelCount there is no earlier scan, so nothing is written for
                            // that channel, but the index still advances.
                            measurement = (signedIntArrayPtr[scanIndex] - signedIntArrayPtr[scanIndex - channelCount]);
                            if (this.channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Hz) {
                                scanData[scanDataIndex] = daqScanRate * measurement;
                            }
                            else {
                                scanData[scanDataIndex] = measurement;
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else if (counterMeasurement == CounterMeasurement.Period) {
                    for (int i = 0; i < channelCount; i++) {
                        if (scanIndex >= channelCount) {
                            // Period in seconds inverts the rate: 20 counts at 100 scans per
                            // second gives 1 / 2000 = 0.0005 s. Other units return the raw count
                            // difference.
                            measurement = (signedIntArrayPtr[scanIndex] - signedIntArrayPtr[scanIndex - channelCount]);
                            if (this.channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds) {
                                scanData[scanDataIndex] = 1.0f / (daqScanRate * measurement);
                            }
                            else {
                                scanData[scanDataIndex] = measurement;
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else if (counterMeasurement == CounterMeasurement.Encoder) {
                    for (int i = 0; i < channelCount; i++) {
                        // Only channel 0, and channel 2 when exactly four channels are scanned,
                        // produce output, written to consecutive scanData slots. The other samples
                        // are skipped but still advance scanIndex.
                        if (i == 0 || (channelCount == 4 && i == 2)) {
                            if (this.channelInfoList[i].ExtendedCiInfo.EncoderUnits == EncoderUnits.Ticks) {
                                scanData[scanDataIndex] = signedIntArrayPtr[scanIndex];
                            }
                            else {
                                scanData[scanDataIndex] = (float)GetEncoderAngle(channelInfoList[i], m_encoderAngleReference[i], signedIntArrayPtr[scanIndex]);
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else {
                    for (int i = 0; i < channelCount; i++) {
                        channelInfo = channelInfoList[i];
                        // Edge counts become virtual counts from the current and previous raw
                        // readings. The result is stored at the channel's DataIndex, and the
                        // reading becomes the new previous value.
                        m_currentULCount[i] = signedIntArrayPtr[scanIndex];
                        scanData[channelInfo.DataIndex] = this.GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                        m_previousULCount[i] = m_currentULCount[i];

                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }

                }
            }
            else {
                // The mutex makes this read wait until a writer thread has finished a whole pass.
                // Buffered mode takes values from the ring in order. Non-buffered mode converts
                // the latest raw counts.
                m_swPacedDataMutex.WaitOne();
                for (int i = 0; i < channelCount; i++) {
                    channelInfo = channelInfoList[i];
                    if (m_softwarePacingMode == SoftwarePacingMode.Buffered) {
                        scanData[channelInfo.DataIndex] = (float)(swPacedCounterBuffer[swPacedReadIndex++]);
                        if (swPacedReadIndex >= totalCount) {
                            swPacedReadIndex = 0;
                        }
                    }
                    else {
                        m_currentULCount[i] = (int)dataBufferInXfer[i];
                        scanData[channelInfo.DataIndex] = GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                        m_previousULCount[i] = m_currentULCount[i];
                    }
                }
                m_swPacedDataMutex.ReleaseMutex();
            }
            // Each call reads exactly one scan, so the read position advances by one and sample
            // time by one interval before the overrun check.
            CurrentReadPosition++;

            // Get time value.
            m_sampleScanTime += (decimal)m_intervalTicks;

            bufferOverrun = CheckOverrun();
        }

        /// <summary>
        /// unsafe method for retrieving the Counter measurement results, copies the data from the memory area(.Net or Win32) into the scanData array.
        /// </summary>
        /// <param name="scanData">scanData where counter measurements are copied</param>
        /// <param name="bufferOverrun">a flag set when data is read faster than it is captured. Is used to peek if any error occurred while capturing data.</param>
        public override unsafe void GetNextScanData(double[] scanData, ref bool bufferOverrun) {
            // Double version of the single-scan read. It adds millisecond and microsecond period
            // scaling, and checks overrun on the hardware path only when there is no pre-trigger
            // count.
            bufferOverrun = false;

            if (functionInfo.pacerSupport && !this.pacerOverride) {
                int* signedIntArrayPtr = (int*)memory.Handle;
                int scanDataIndex = 0;
                int measurement;
                if (counterMeasurement == CounterMeasurement.Frequency) {
                    for (int i = 0; i < channelCount; i++) {
                        if (scanIndex >= channelCount) {
                            measurement = (signedIntArrayPtr[scanIndex] - signedIntArrayPtr[scanIndex - channelCount]);
                            if (this.channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Hz) {
                                scanData[scanDataIndex] = daqScanRate * measurement;
                            }
                            else {
                                scanData[scanDataIndex] = measurement;
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else if (counterMeasurement == CounterMeasurement.Period) {
                    for (int i = 0; i < channelCount; i++) {
                        if (scanIndex >= channelCount) {
                            measurement = (signedIntArrayPtr[scanIndex] - signedIntArrayPtr[scanIndex - channelCount]);
                            if (this.channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds) {
                                scanData[scanDataIndex] = 1.0d / (daqScanRate * measurement);
                            }
                            else if (this.channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds) {
                                // Scales the inverted rate: 20 counts at 100 scans per second
                                // gives 1000 / 2000 = 0.5 ms.
                                scanData[scanDataIndex] = 1000.0d * (1.0d / (daqScanRate * measurement));
                            }
                            else if (this.channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds) {
                                scanData[scanDataIndex] = 1000000.0d * (1.0d / (daqScanRate * measurement));
                            }
                            else {
                                scanData[scanDataIndex] = measurement;
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else if (counterMeasurement == CounterMeasurement.Encoder) {
                    for (int i = 0; i < channelCount; i++) {
                        if (i == 0 || (channelCount == 4 && i == 2)) {
                            if (this.channelInfoList[i].ExtendedCiInfo.EncoderUnits == EncoderUnits.Ticks) {
                                scanData[scanDataIndex] = signedIntArrayPtr[scanIndex];
                            }
                            else {
                                scanData[scanDataIndex] = GetEncoderAngle(channelInfoList[i], m_encoderAngleReference[i], signedIntArrayPtr[scanIndex]);
                            }
                            scanDataIndex++;
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                else {
                    for (int i = 0; i < channelCount; i++) {
                        channelInfo = channelInfoList[i];
                        if (counterMeasurement == CounterMeasurement.Encoder) {
                            scanData[channelInfo.DataIndex] = signedIntArrayPtr[scanIndex];
                        }
                        else {
                            measurement = signedIntArrayPtr[scanIndex];
                            m_currentULCount[i] = measurement;
                            scanData[channelInfo.DataIndex] = this.GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                            m_previousULCount[i] = m_currentULCount[i];
                        }
                        if (++scanIndex >= totalCount) {
                            scanIndex = 0;
                        }
                    }
                }
                CurrentReadPosition++;

                // Get time value.
                m_sampleScanTime += (decimal)m_intervalTicks;

                // With a pre-trigger count set, the hardware path leaves bufferOverrun false.
                if (preTriggerCount == 0) {
                    bufferOverrun = CheckOverrun();
                }
            }
            else {
                m_swPacedDataMutex.WaitOne();
                for (int i = 0; i < channelCount; i++) {
                    channelInfo = channelInfoList[i];
                    if (m_softwarePacingMode == SoftwarePacingMode.Buffered) {
                        scanData[channelInfo.DataIndex] = swPacedCounterBuffer[swPacedReadIndex++];
                        if (swPacedReadIndex >= totalCount) {
                            swPacedReadIndex = 0;
                        }
                    }
                    else {
                        // Before the polling threads have allocated the transfer array, a count of
                        // 0 is used for every channel.
                        if (dataBufferInXfer != null)
                            m_currentULCount[i] = (int)dataBufferInXfer[i];
                        else
                            m_currentULCount[i] = 0;
                        scanData[channelInfo.DataIndex] = GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                        m_previousULCount[i] = m_currentULCount[i];
                    }
                }
                m_swPacedDataMutex.ReleaseMutex();
                CurrentReadPosition++;

                // Get time value.
                m_sampleScanTime += (decimal)m_intervalTicks;

                bufferOverrun = CheckOverrun();
            }
        }

        /// <summary>
        /// unsafe method for retrieving the Counter measurement results, copies the data from the memory area(.Net or Win32) into the scanData array.
        /// Typically only called for counter input.
        /// </summary>
        /// <param name="scanData">scanData where counter measurements are copied</param>
        /// <param name="numberOfScans">number of scans of data</param>
        /// <param name="bufferOverrun">a flag set when data is read faster than it is captured. Is used to peek if any error occurred while capturing data.</param>
        public override void GetNextScanBlock(float[,] scanData, int numberOfScans, ref bool bufferOverrun) {
            bufferOverrun = false;

            // Reads numberOfScans scans at once from a copy laid out scan by scan, so channel i of
            // scan j is at j * channelCount + i. Only counters whose indexArray entry equals their
            // own position are converted. c counts the converted counters and indexes the
            // raw-count state arrays.
            if (functionInfo.pacerSupport && !this.pacerOverride) {
                int maxCount = functionInfo.maxCount;
                int c = 0;
                int scanChannelCount = lastChannel - firstChannel + 1;
                int x = 0;
                int[] result = this.CopyFromULIntBuffer(numberOfScans);

                for (int i = 0; i < scanChannelCount; i++) {
                    x = this.indexArray[i];
                    if (i == x) {
                        double tickSize = GetTickSize(channelInfoList[i]);

                        for (int j = 0; j < numberOfScans; j++) {
                            if (counterMeasurement == CounterMeasurement.Frequency) {
                                float freq = 0f;
                                // freq first holds the interval, ticks * tickSize, scaled by 1000
                                // or 1000000 for kHz or MHz. Its inverse is the rate. For example,
                                // 48000 ticks of 20.83 ns is about 0.001 s, which gives 1000 Hz,
                                // or 1 in kHz. Ticks units skip the inverse and return the raw
                                // value.
                                if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Hz) {
                                    freq = (float)(result[j * channelCount + i] * tickSize);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.KHz) {
                                    freq = (float)(result[j * channelCount + i] * tickSize * 1000);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.MHz) {
                                    freq = (float)(result[j * channelCount + i] * tickSize * 1000000);
                                }

                                scanData[i, j] = (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Ticks) ? result[j * channelCount + i] : 1f / freq;
                            }
                            else if (counterMeasurement == CounterMeasurement.Period) {
                                // Period and pulse width scale ticks * tickSize directly into
                                // seconds, milliseconds or microseconds. A Ticks unit matches none
                                // of these branches.
                                if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize * 1000);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize * 1000000);
                                }
                            }
                            else if (counterMeasurement == CounterMeasurement.PulseWidth) {
                                if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.Seconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MilliSeconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize * 1000);
                                }
                                else if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MicroSeconds) {
                                    scanData[i, j] = (float)(result[j * channelCount + i] * tickSize * 1000000);
                                }
                            }
                            else {
                                // Remaining types become virtual counts. The counter's position c
                                // selects its previous raw reading.
                                m_currentULCount[c] = result[j * channelCount + i];
                                scanData[i, j] = this.GetVirtualCount(c, functionInfo, m_currentULCount[c], m_previousULCount[c]);
                                m_previousULCount[c] = m_currentULCount[c];
                            }
                        }

                        c++;
                    }
                }

                // The whole block advances the read position and sample time at once, for example
                // by 0.5 s for 50 scans at 100 scans per second.
                CurrentReadPosition += numberOfScans;
                m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);
                bufferOverrun = CheckOverrun();
            }
            else {
                // Software ring read. Channel i starts at swPacedReadIndex + i and steps by
                // channelCount. For example, with three channels and read index 6, channel 1 reads
                // slots 7, 10 and 13. Each step past the end restarts at 0.
                for (int i = 0; i < channelCount; i++) {
                    int idx = swPacedReadIndex + i;

                    for (int j = 0; j < numberOfScans; j++) {
                        scanData[channelInfoList[i].DataIndex, j] = (float)(swPacedCounterBuffer[idx]);
                        idx += channelCount;
                        if (idx >= totalCount) {
                            idx = 0;
                        }
                    }
                }

                // The shared read index moves past the whole block and is reset to 0 once it
                // reaches totalCount. For example, 21 + 3 * 3 = 30, which equals a totalCount of
                // 30 and becomes 0.
                swPacedReadIndex += channelCount * numberOfScans;
                if (swPacedReadIndex >= totalCount) {
                    swPacedReadIndex = 0;
                }

                CurrentReadPosition += numberOfScans;
                m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);

                bufferOverrun = CheckOverrun();
            }
        }

        /// <summary>
        /// Retrieves counter measurements from pieces of memory, navigates through the buffer to find the
        /// data it wants by scan index. 
        /// </summary>
        /// <param name="scanData">scanData where counter measurements are copied</param>
        /// <param name="numberOfScans">number of scans of data</param>
        /// <param name="bufferOverrun">a flag set when data is read faster than it is captured. Is used to peek if any error occurred while capturing data.</param>
        public override void GetNextScanBlock(double[,] scanData, int numberOfScans, ref bool bufferOverrun) {
            if (functionInfo.pacerSupport && !this.pacerOverride) {
                int maxCount = functionInfo.maxCount;
                int c = 0;
                int scanChannelCount = lastChannel - firstChannel + 1;
                int x = 0;
                // The unsigned copy keeps counts of 2^31 and above positive during conversion.
                uint[] result = this.CopyFromULUIntBuffer(numberOfScans);

                for (int i = 0; i < scanChannelCount; i++) {
                    x = this.indexArray[i];
                    // The counterMeasurement field is overwritten with each counter's own type.
                    // Each counter is converted by its own type, and after the call the field
                    // holds the last one.
                    this.counterMeasurement = this.channelInfoList[i].ExtendedCiInfo.MeasurementType;
                    double tickSize = GetTickSize(channelInfoList[i]);

                    for (int j = 0; j < numberOfScans; j++) {
                        if (counterMeasurement == CounterMeasurement.Frequency) {
                            double freq = 0d;
                            if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Hz) {
                                freq = (result[j * channelCount + i] * tickSize);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.KHz) {
                                freq = (result[j * channelCount + i] * tickSize * 1000);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.MHz) {
                                freq = (result[j * channelCount + i] * tickSize * 1000000);
                            }

                            scanData[i, j] = (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Ticks) ? result[j * channelCount + i] : 1.0d / freq;
                        }
                        else if (counterMeasurement == CounterMeasurement.Period) {
                            if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds) {
                                scanData[i, j] = result[j * channelCount + i] * tickSize;
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000000);
                            }
                        }
                        else if (counterMeasurement == CounterMeasurement.PulseWidth) {
                            if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.Seconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MilliSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MicroSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000000);
                            }
                        }
                        else if (counterMeasurement == CounterMeasurement.Timing) {
                            // Timing results are raw ticks or ticks * tickSize, scaled to
                            // milliseconds or microseconds as the units require.
                            if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.Ticks) {
                                scanData[i, j] = (result[j * channelCount + i]);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.Seconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MilliSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MicroSeconds) {
                                scanData[i, j] = (result[j * channelCount + i] * tickSize * 1000000);
                            }
                        }
                        else if (counterMeasurement == CounterMeasurement.Encoder) {
                            if (channelInfoList[i].ExtendedCiInfo.EncoderUnits == EncoderUnits.Ticks) {
                                scanData[i, j] = (double)(result[j * channelCount + i]);
                            }
                            else {
                                // Encoder angles take the unsigned sample cast back to int, so the
                                // angle code receives the signed reading.
                                scanData[i, j] = GetEncoderAngle(channelInfoList[i],m_encoderAngleReference[i],(int)result[j*channelCount+i]);
                            }
                        }
                        else {
                            m_currentULCount[c] = (int)result[j * channelCount + i];
                            scanData[i, j] = this.GetVirtualCount(c, functionInfo, m_currentULCount[c], m_previousULCount[c]);
                            m_previousULCount[c] = m_currentULCount[c];
                        }
                    }

                    c++;
                }

                CurrentReadPosition += numberOfScans;
                m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);
                bufferOverrun = CheckOverrun();
            }
            else {
                for (int i = 0; i < channelCount; i++) {
                    int idx = swPacedReadIndex + i;

                    for (int j = 0; j < numberOfScans; j++) {
                        scanData[channelInfoList[i].DataIndex, j] = swPacedCounterBuffer[idx];
                        idx += channelCount;
                        if (idx >= totalCount) {
                            idx = 0;
                        }
                    }
                }

                swPacedReadIndex += channelCount * numberOfScans;
                if (swPacedReadIndex >= totalCount) {
                    swPacedReadIndex = 0;
                }

                CurrentReadPosition += numberOfScans;
                m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);

                bufferOverrun = CheckOverrun();
            }
        }

        /// <summary>
        /// Times one counter read and compares it with the channel's MeasurementTime. If twice the
        /// read time reaches MeasurementTime, it sets MeasurementTimeTooShort and records five
        /// times the read time, rounded to milliseconds, as the relative minimum. For example, a 30
        /// ms read against 50 ms gives 60 &gt;= 50, an error, and a minimum of 0.15 s. The check
        /// runs only when MeasurementTime changed, and after a successful read the new value is
        /// stored even when it failed the check.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected void CheckMeasurementTime(int channelInfoIndex) {
            if (channelInfoList[channelInfoIndex].ExtendedCiInfo.MeasurementTime !=
                m_previousMeasurementTime[channelInfoIndex]) {
                int temp = 0;
                long t1;
                long t2;
                double measurementTime;

                DateTime preCount = System.DateTime.Now;
                t1 = preCount.Ticks;
                ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[channelInfoIndex].Channel, ref temp);
                DateTime postCount = System.DateTime.Now;
                t2 = postCount.Ticks;

                if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    // DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds.
                    measurementTime = (double)(t2 - t1)/10000000.0;
                    if (2.0d*measurementTime >=
                        channelInfoList[channelInfoIndex].ExtendedCiInfo.MeasurementTime) {
                        ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.MeasurementTimeTooShort;
                        m_relativeMinimumMeasurementTime = Math.Round((5.0d*measurementTime), 3);
                    }
                    m_previousMeasurementTime[channelInfoIndex] =
                        channelInfoList[channelInfoIndex].ExtendedCiInfo.MeasurementTime;
                }
            }
        }

        /// <summary>
        /// Software-paced loop for frequency, period, pulse width and timing channels. It marks
        /// Running, releases Start, and validates the measurement times. It then takes one
        /// measurement per channel per pass, appends each to the ring, and counts scans until
        /// TaskRunning clears or a finite scan fills its buffer.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        private void MeasurementLoopThread() {

            double measurement = 0;
            int stopTime;
            // Ring capacity in scans: for example, 300 slots over 3 channels gives 100.
            int currentCycleCount = swPacedCounterBuffer.Length / channelCount;

            Status = GalsarenDaq.Status.Running;
            // The signal is sent before the measurement-time checks, so Start returns even when a
            // check below fails and the thread ends.
            _measurementLoopWaitHandle.Set();

            for (int i = 0; i < channelInfoList.Count && TaskRunning; i++) {
                if (!CanDoInternalHardwareMeasurements)
                {
                    if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Period ||
                        channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency) {
                        // Only frequency and period channels on devices without internal
                        // measurement need their measurement time checked. The first error ends
                        // the thread.
                        CheckMeasurementTime(i);
                    }
                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        return;
                    }
                }
            }

            bool timedOut = false;
            while (TaskRunning) {
                try {
                    for (int i = 0; i < channelInfoList.Count && TaskRunning; i++) {
                        if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency) {
                            // Each software frequency or period measurement blocks for about
                            // MeasurementTime, so one pass over the channels takes at least the
                            // sum of those times.
                            measurement = GetCounterMeasurement(i, -1, ref timedOut);
                        }
                        else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                            measurement = MeasurePeriod(i);
                        }
                        else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.PulseWidth) {
                            // Pulse width and timing read the counter once. The tick count is
                            // returned directly or converted to seconds, then multiplied by 1000
                            // or 1000000 for smaller units.
                            stopTime = 0;
                            ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref stopTime);
                            if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.Ticks) {
                                measurement = stopTime;
                            }
                            else {
                                double tickSize = GetTickSize(channelInfoList[i]);
                                measurement = tickSize * stopTime;
                                if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MilliSeconds) {
                                    measurement *= 1000.0d;
                                }
                                if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MicroSeconds) {
                                    measurement *= 1000000.0d;
                                }
                            }
                        }
                        else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Timing) {
                            int match = 0;
                            ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref match);
                            if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.Ticks) {
                                measurement = match;
                            }
                            else {
                                double tickSize = GetTickSize(channelInfoList[i]);
                                measurement = tickSize * match;
                                if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MilliSeconds) {
                                    measurement *= 1000.0d;
                                }
                                if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MicroSeconds) {
                                    measurement *= 1000000.0d;
                                }
                            }
                        }
                        // A failed read leaves the channel loop before its value is written, so a
                        // partial scan is still counted below.
                        if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            break;
                        }
                        swPacedCounterBuffer[swPacedWriteIndex++] = measurement;
                        if (swPacedWriteIndex >= totalCount) {
                            swPacedWriteIndex = 0;
                        }
                    }

                    // In continuous mode, m_measurementCount is reduced by the ring capacity
                    // whenever it reaches it, while ScanCount keeps rising. A finite scan ends
                    // when channelCount times the count equals totalCount exactly, for example 3 *
                    // 100 = 300.
                    ++m_measurementCount;
                    ++ScanCount;
                    if (!m_finiteScan) {
                        if (m_measurementCount >= currentCycleCount) {
                            m_measurementCount -= currentCycleCount;
                        }
                    }
                    else if (channelCount * m_measurementCount == totalCount) {
                        break;
                    }

                }
                catch (System.Threading.ThreadAbortException) {
                    // An aborted thread records the abort in scanLoopThreadAborted.
                    scanLoopThreadAborted = true;
                }
                // A measurement of -1 is treated as a timeout. Both counters are forced to the
                // ring length, a -1 in the first slot is replaced with 0 before returning, and
                // otherwise the loop ends.
                if (measurement == -1) { // we timed out
                    m_measurementCount = swPacedCounterBuffer.Length;
                    ScanCount = (int)m_measurementCount;
                    if (swPacedCounterBuffer[0] == -1) {
                        swPacedCounterBuffer[0] = 0;
                        return;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Non-buffered polling loop. In each pass it reads every counter under the data mutex, so
        /// readers see a complete set, then sleeps pacerThreadSleepTime. Any read error sets Status
        /// to Error and ends the loop, and TaskRunning is always cleared on exit.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        private void NonBufferedScanLoopThread() {
            int currentULCount = 0;
            while (TaskRunning) {
                m_swPacedDataMutex.WaitOne();
                for (int i = 0; i < channelCount && TaskRunning; i++) {
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref currentULCount);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        m_currentULCount[i] = currentULCount;
                        if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                            // Only edge-count channels publish a value. Other channels keep
                            // whatever their transfer slot last held.
                            dataBufferInXfer[i] = (float)(m_currentULCount[i]);
                        }
                    }
                }
                m_swPacedDataMutex.ReleaseMutex();
                if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    Status = GalsarenDaq.Status.Error;
                    break;
                }
                Status = GalsarenDaq.Status.Running;
                Thread.Sleep(pacerThreadSleepTime);
            }
            TaskRunning = false;
        }

        /// <summary>
        /// Buffered polling loop. In each pass it reads every channel, converts or virtualizes the
        /// value, and appends it to the ring under the data mutex. It then busy-waits until the
        /// cycle time has passed, shortening the next cycle after an overrun.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        private void BufferedScanLoopThread() {
            int currentCycleCount = totalCount / channelCount;
            double intendedMsPerCycle = 1000.0 / scanRate;
            double elapsedTime;
            int currentULCount = 0;
            long sw_ticks;
            bool continueProcessing = TaskRunning;
            // The cycle target starts at swPacerTargetTime and is adjusted after every pass to
            // make up for lateness.
            double currentMsPerCycle = swPacerTargetTime;

            try {
                previousSwPacerTicks = 0;
                swPacerStopWatch.Reset();
                swPacerStopWatch.Start();

                while (continueProcessing && TaskRunning) {
                    // put each channel's data into a buffer
                    m_swPacedDataMutex.WaitOne();
                    for (int i = 0; i < channelCount && continueProcessing == true; i++) {
                        // Counters that measure internally return tick counts. These are treated
                        // as unsigned, so -1 means 4294967295 ticks.
                        if (this.CanDoInternalHardwareMeasurements) {
                            double tickSize = GetTickSize(channelInfoList[i]);
                            ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref currentULCount);
                            m_currentULCount[i] = currentULCount;
                            if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                                swPacedCounterBuffer[swPacedWriteIndex++] = ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency) {
                                if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.Ticks) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                }
                                else if ((tickSize * ConvertSignedIntToUnsignedDouble(m_currentULCount[i])) == 0) { // we must check for freq = zero
                                    swPacedCounterBuffer[swPacedWriteIndex] = 0.0;
                                }
                                else {
                                    swPacedCounterBuffer[swPacedWriteIndex] = 1.0 / (tickSize * ConvertSignedIntToUnsignedDouble(m_currentULCount[i]));
                                }
                                if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.KHz) {// want output in kilohertz
                                    swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] / 1000.0;
                                }
                                if (channelInfoList[i].ExtendedCiInfo.FrequencyUnits == FrequencyUnits.MHz) {// want output in megahertz
                                    swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] / 1000000.0;
                                }
                                ++swPacedWriteIndex;
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                                // Period, pulse width and timing multiply ticks by tickSize to get
                                // seconds, then by 1000 or 1000000. A Ticks unit stores the
                                // unsigned count unchanged.
                                if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Ticks) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                }
                                else {
                                    swPacedCounterBuffer[swPacedWriteIndex] = tickSize * ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                }
                                if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000.0;
                                }
                                if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000000.0;
                                }
                                ++swPacedWriteIndex;
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.PulseWidth) {
                                if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.Ticks) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                }
                                else {
                                    swPacedCounterBuffer[swPacedWriteIndex] = tickSize * ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                    if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MilliSeconds) {
                                        swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000.0;
                                    }
                                    if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MicroSeconds) {
                                        swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000000.0;
                                    }
                                }
                                ++swPacedWriteIndex;
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Timing) {
                                if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.Ticks) {
                                    swPacedCounterBuffer[swPacedWriteIndex] = ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                }
                                else {
                                    swPacedCounterBuffer[swPacedWriteIndex] = tickSize * ConvertSignedIntToUnsignedDouble(m_currentULCount[i]);
                                    if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MilliSeconds) {
                                        swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000.0;
                                    }
                                    if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MicroSeconds) {
                                        swPacedCounterBuffer[swPacedWriteIndex] = swPacedCounterBuffer[swPacedWriteIndex] * 1000000.0;
                                    }
                                }
                                ++swPacedWriteIndex;
                            }
                            // wrap around if needed
                            if (swPacedWriteIndex >= totalCount) {
                                swPacedWriteIndex = 0;
                            }
                        }
                        else {
                            // Without internal measurement, only edge-count channels are read
                            // here. Encoder channels read their value through Get7266CountValue
                            // below.
                            if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                                ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref currentULCount);
                                m_currentULCount[i] = currentULCount;
                            }
                            // An error marks Status as Error and leaves the channel loop. The
                            // mutex is released after the loop either way.
                            if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                                Status = GalsarenDaq.Status.Error;
                                break;
                            }
                            Status = GalsarenDaq.Status.Running;
                            if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                                // The virtual count goes into the ring, and the current reading
                                // becomes the previous one for the next pass.
                                swPacedCounterBuffer[swPacedWriteIndex++] = this.GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                                m_previousULCount[i] = m_currentULCount[i];
                            }
                            else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                                swPacedCounterBuffer[swPacedWriteIndex++] = Get7266CountValue(i);
                            }
                            if (swPacedWriteIndex >= totalCount) {
                                swPacedWriteIndex = 0;
                            }
                        }
                    } // end for (int i...
                    m_swPacedDataMutex.ReleaseMutex();

                    // execute the below only if all channels were read
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        // Only error-free passes count as scans. A finite scan stops once
                        // ScanCount reaches numberOfScans.
                        ++ScanCount;

                        if (numberOfScans != 0 && ScanCount >= numberOfScans) {
                            continueProcessing = false;
                        }
                        ScanCountOld = ScanCount;
                    }

                    // Check whether enough time has elapsed before starting next cycle.
                    long curTicks = 0;
                    // Spins with Sleep(0) until the cycle time has passed, or the task stops.
                    // Elapsed time is in milliseconds, measured from previousSwPacerTicks.
                    do {
                        curTicks = swPacerStopWatch.ElapsedTicks;
                        sw_ticks = curTicks - previousSwPacerTicks;
                        elapsedTime = (1000.0 * (stopWatchResolution * sw_ticks));
                        Thread.Sleep(0);
                    }
                    while (elapsedTime < currentMsPerCycle && (continueProcessing && TaskRunning));
                    // An overrun of more than 5 percent shortens the next cycle by the overrun.
                    // With a 20 ms target and 22 ms elapsed, 22 > 21, so the next cycle is 18 ms.
                    // With 20.5 ms elapsed, it returns to 20.
                    if (elapsedTime > 1.05 * currentMsPerCycle) {
                        currentMsPerCycle = swPacerTargetTime - (elapsedTime - currentMsPerCycle);
                    }
                    else {
                        currentMsPerCycle = swPacerTargetTime;
                    }
                    // The next cycle is timed from the tick value read in the wait loop, so time
                    // spent after the wait counts toward the next cycle.
                    previousSwPacerTicks = curTicks;

                    if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        break;
                    }
                } // end while (continueProcessing)
                swPacerStopWatch.Stop();
                scanLoopThreadAborted = false;
            }
            catch (System.Threading.ThreadAbortException) {
                scanLoopThreadAborted = true;
            }


        }

        /// <summary>
        /// Reinterprets a signed 32-bit value as unsigned by adding 2^32 to negative values. For
        /// example, -1 gives -1 + 2147483648 + 2147483647 + 1 = 4294967295.
        /// </summary>
        private double ConvertSignedIntToUnsignedDouble(int signedIntValue) {
            double unsignedLongValue = 0;

            if (signedIntValue >= 0) {
                unsignedLongValue = (double)signedIntValue;
            }
            else {
                unsignedLongValue = (double)signedIntValue - Int32.MinValue + Int32.MaxValue + 1;
            }
            return unsignedLongValue;
        }

        public override void SingleIO(float[] scanData, double timeOutValue, out bool timedOut) {
            // First step configure the counter based on user values.
            int preLoadCount = 0;
            // Single on-demand read. Unconfigured counters are set up according to their mask,
            // each channel is measured once into singleScanData, and the results are copied to
            // scanData by DataIndex. The loops index channelInfoList by the array length, so
            // scanData must not be longer than the channel list.
            int scanSize = scanData.Length;
            timedOut = false;
            if (!CheckChannelList()) { return; }

            // The cached result array is kept between calls and replaced only when the requested
            // size changes.
            if (singleScanData == null || singleScanData.Length != scanSize) {
                singleScanData = new float[scanSize];
            }
            // If any channel is unconfigured, all three state arrays are replaced, so every
            // channel's count history restarts at zero, not just that channel's.
            for (int i = 0; i < channelCount; i++) {
                if (!channelInfoList[i].ExtendedCiInfo.Configured) {
                    m_virtualCount = new long[channelInfoList.Count];
                    m_currentULCount = new int[channelInfoList.Count];
                    m_previousULCount = new int[channelInfoList.Count];
                }
            }

            for (int i = 0; i < channelCount; i++) {// make sure the counter is configured and ready
                if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 2)  // 9513
                {
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    // Uses the same fifth argument as LoadCounter: ((Channel - 1) % 5) + 1.
                    ErrorCode = ulSynchronizer.Config9513(deviceID, channelInfoList[i].Channel, gateControl, (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, ((channelInfoList[i].Channel - 1) % 5) + 1, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl);
                    bool initialized = false;
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                        m_currentULCount[i] = m_previousULCount[i] = 0;
                        // Read and then load counter
                        ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref preLoadCount);
                        ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, (uint)functionInfo.maxCount);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            // currentCount here is the class field, the same one UpdateStatus
                            // fills from device status on the hardware path.
                            initialized = WaitForLoadValue(channelInfoList[i], preLoadCount, ref m_previousULCount[i], out currentCount);
                            m_currentULCount[i] = currentCount;
                        }
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (initialized) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                        }
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 1)  // 8254
                {
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref preLoadCount);
                    ErrorCode = ulSynchronizer.Config8254(deviceID, channelInfoList[i].Channel);
                    bool initialized = false;
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, (uint)functionInfo.maxCount);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            initialized = WaitForLoadValue(channelInfoList[i], preLoadCount,
                                ref m_previousULCount[i], out currentCount);
                            m_currentULCount[i] = currentCount;
                        }
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (initialized) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                        }
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 4) {
                    //quad counter
                    ConfigureQuadCounterForQuadratureDecoding(i);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        channelInfoList[i].ExtendedCiInfo.Configured = true;
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 5) {
                    // 82C54
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, 0);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        channelInfoList[i].ExtendedCiInfo.Configured = true;
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 6) {
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;

                    // This branch refuses encoder mode for the whole controller, based on
                    // counterMeasurement rather than the channel's own type. It configures the
                    // scan with the channel's own number as the mapped channel.
                    if (counterMeasurement == CounterMeasurement.Encoder) {
                        ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NotImplementedForDeviceType;
                    }
                    else {
                        uint counterExtendedConfig = 0;
                        if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter) {
                            if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges
                                && !channelInfoList[i].ExtendedCiInfo.Recycle
                                && !channelInfoList[i].ExtendedCiInfo.RangeLimitOn) {
                                channelInfoList[i].ExtendedCiInfo.RangeLimitOn = true;
                                channelInfoList[i].ExtendedCiInfo.MaxLimitReg = System.Convert.ToUInt64((Math.Pow(2, 32) - 1));
                            }
                            counterExtendedConfig = GetScanCounterConfigMode(channelInfoList[i].ExtendedCiInfo);
                        }
                        ErrorCode = ulSynchronizer.CConfigScan(deviceID, (short)channelInfoList[i].Channel, (int)counterExtendedConfig, (int)channelInfoList[i].ExtendedCiInfo.DebounceTime, (int)channelInfoList[i].ExtendedCiInfo.DebounceMode,
                            (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, (int)channelInfoList[i].ExtendedCiInfo.MeasurementTickSize, channelInfoList[i].Channel);
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        channelInfoList[i].ExtendedCiInfo.Configured = true;
                        // After a successful configuration, the counter is cleared and, on
                        // composite devices, loaded with its limit, output and initial-count
                        // registers.
                        ulSynchronizer.CClear(deviceID, channelInfoList[i].Channel);
                        if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter) {
                            CbwApi.Instance.CLoad32(deviceID, 900 + channelInfoList[i].Channel,
                            (uint)channelInfoList[i].ExtendedCiInfo.MinLimitReg);
                            CbwApi.Instance.CLoad32(deviceID, 1000 + channelInfoList[i].Channel,
                            (uint)channelInfoList[i].ExtendedCiInfo.MaxLimitReg);
                            CbwApi.Instance.CLoad32(deviceID, 1100 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.OutputVal0Reg);
                            CbwApi.Instance.CLoad32(deviceID, 1200 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.OutputVal1Reg);
                            CbwApi.Instance.CLoad32(deviceID, channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.InitialCount);
                        }
                    }
                    channelInfoList[i].ExtendedCiInfo.Configured = true;
                }
            }
            // checkCounterConfiguration is cleared only when every channel reports Configured.
            int numOfConfigChannel = 0;
            for (int i = 0; i < channelCount; i++) {
                if (channelInfoList[i].ExtendedCiInfo.Configured) {
                    numOfConfigChannel++;
                }
            }
            if (numOfConfigChannel == channelCount)
                checkCounterConfiguration = false;
            //Set up the count information for up/down counters.
            m_maxVirtualCount = (long)Math.Pow(2, (double)VirtualCounterSize) - 1;
            float preCount = 0f;
            for (int i = 0; i < scanSize; i++) {
                if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref currentCount);
                    m_currentULCount[i] = currentCount;
                    preCount = GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                    m_previousULCount[i] = m_currentULCount[i];
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency) {
                    // Composite devices measure internally and honour the caller's timeout. Other
                    // devices first check the measurement time and then count in software without
                    // a timeout.
                    if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) ==
                        CompositeInputType.CompositeInputWithInternalCounter) {
                        preCount = (float)GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                    else {
                        CheckMeasurementTime(i);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            preCount = (float)GetCounterMeasurement(i, -1, ref timedOut);
                        }
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                    if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) ==
                        CompositeInputType.CompositeInputWithInternalCounter) {
                        preCount = (float)GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                    else {
                        CheckMeasurementTime(i);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            preCount = (float)MeasurePeriod(i);
                        }
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {

                    if (channelInfoList[i].Mask == 4) {
                        // Encoder values are read only from mask 4 channels, through the
                        // rollover-aware reader.
                        preCount = (float)Get7266CountValue(i);
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.PulseWidth) {
                    int stopTime = 0;
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref stopTime);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.Ticks) {
                            preCount = stopTime;
                        }
                        else {
                            double tickSize = GetTickSize(channelInfoList[i]);
                            preCount = (float)tickSize * stopTime;
                            if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MilliSeconds) {
                                preCount *= 1000.0f;
                            }
                            if (channelInfoList[i].ExtendedCiInfo.PulseWidthUnits == PulseWidthUnits.MicroSeconds) {
                                preCount *= 1000000.0f;
                            }
                        }
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Timing) {
                    int match = 0;
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref match);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.Ticks) {
                            preCount = match;
                        }
                        else {
                            double tickSize = GetTickSize(channelInfoList[i]);
                            preCount = (float)tickSize * match;
                            if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MilliSeconds) {
                                preCount *= 1000.0f;
                            }
                            if (channelInfoList[i].ExtendedCiInfo.TimingModeUnits == TimingModeUnits.MicroSeconds) {
                                preCount *= 1000000.0f;
                            }
                        }
                    }
                }

                // Sample time is refreshed after each channel, so it reflects the last channel
                // read.
                m_sampleScanTime = (decimal)System.DateTime.Now.Ticks / 10000000;
                m_sampleScanTime -= lvDateTimeSeconds;

                // The first error stops the remaining channels, and the error check below returns
                // before scanData is touched.
                if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    break;
                }
                // Only types whose enum values lie from CountEdges through Encoder are copied. Any
                // other type stores 0.
                if (channelInfoList[i].ExtendedCiInfo.MeasurementType >= CounterMeasurement.CountEdges &&
                    channelInfoList[i].ExtendedCiInfo.MeasurementType <= CounterMeasurement.Encoder) {
                    singleScanData[i] = preCount;
                }
                else {
                    singleScanData[i] = 0f;
                }
            }

            if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                Status = GalsarenDaq.Status.Error;
                return;
            }

            for (int i = 0; i < scanSize; i++) {
                scanData[channelInfoList[i].DataIndex] = singleScanData[i];
            }
            // A successful single read always counts as one scan and leaves the controller Idle.
            ScanCount = 1;
            Status = GalsarenDaq.Status.Idle;
        }

        public override void SingleIO(double[] scanData, double timeOutValue, out bool timedOut) {
            // First step configure the counter based on user values.
            int preLoadCount = 0;
            int scanSize = scanData.Length;
            // A local currentCount is used here, so this overload does not change the class field
            // that the float overload writes.
            int currentCount = 0;
            timedOut = false;
            if (!CheckChannelList()) { return; }

            if (singleScanData == null || singleScanData.Length != scanSize) {
                singleScanData = new float[scanSize];
            }
            for (int i = 0; i < channelCount; i++) {
                if (!channelInfoList[i].ExtendedCiInfo.Configured) {
                    m_virtualCount = new long[channelInfoList.Count];
                    m_currentULCount = new int[channelInfoList.Count];
                    m_previousULCount = new int[channelInfoList.Count];
                }
            }

            for (int i = 0; i < channelCount; i++) {// make sure the counter is configured and ready
                // counterMeasurement is set to each channel's own type, so the encoder checks
                // below apply per channel. After the loop it holds the last channel's type.
                counterMeasurement = this.ChannelInfoList[i].ExtendedCiInfo.MeasurementType;

                if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 2) { // 9513
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    ErrorCode = ulSynchronizer.Config9513(deviceID, channelInfoList[i].Channel, gateControl, (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, ((channelInfoList[i].Channel - 1) % 5) + 1, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl);
                    bool initialized = false;
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        // Read and then load counter
                        ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref preLoadCount);
                        ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, (uint)functionInfo.maxCount);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            initialized = WaitForLoadValue(channelInfoList[i], preLoadCount,
                                ref m_previousULCount[i], out currentCount);
                            m_currentULCount[i] = currentCount;
                        }
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (initialized) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                        }
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 1) { // 8254
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref preLoadCount);
                    ErrorCode = ulSynchronizer.Config8254(deviceID, channelInfoList[i].Channel);
                    bool initialized = false;
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, (uint)functionInfo.maxCount);
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            initialized = WaitForLoadValue(channelInfoList[i], preLoadCount,
                                ref m_previousULCount[i], out currentCount);
                            m_currentULCount[i] = currentCount;
                        }
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        if (initialized) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                        }
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 4) {  //quad counter
                    ConfigureQuadCounterForQuadratureDecoding(i);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        channelInfoList[i].ExtendedCiInfo.Configured = true;
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && channelInfoList[i].Mask == 5) {
                    // 82C54
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    ErrorCode = ulSynchronizer.CLoad(deviceID, channelInfoList[i].Channel, 0);
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        channelInfoList[i].ExtendedCiInfo.Configured = true;
                    }
                }
                else if (!channelInfoList[i].ExtendedCiInfo.Configured && (channelInfoList[i].Mask == 6 || channelInfoList[i].Mask == 8)) {
                    m_virtualCount[i] = channelInfoList[i].ExtendedCiInfo.InitialCount;
                    m_currentULCount[i] = m_previousULCount[i] = 0;
                    if (counterMeasurement == CounterMeasurement.Encoder) {
                        if (!CyraTecDesigned) {

                            ConfigureScanCountersForQuadratureDecoding(this.ChannelInfoList);

                            this.ErrorCode = LoadEncoderInitialPosition(this.channelInfoList[i]);
                        } else {
                            this.ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NotImplementedForDeviceType;
                        }
                        if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                        }
                    } else if (!channelInfoList[i].ExtendedCiInfo.Configured) {
                        uint counterExtendedConfig = 0;
                        if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter) {
                            if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges
                                && !channelInfoList[i].ExtendedCiInfo.Recycle
                                && !channelInfoList[i].ExtendedCiInfo.RangeLimitOn) {
                                channelInfoList[i].ExtendedCiInfo.RangeLimitOn = true;
                                channelInfoList[i].ExtendedCiInfo.MaxLimitReg = System.Convert.ToUInt64((Math.Pow(2, 32) - 1));
                            }
                            counterExtendedConfig = GetScanCounterConfigMode(channelInfoList[i].ExtendedCiInfo);
                        }
                        // The counter is first configured with mode 0 and cleared, then configured
                        // again with the computed mode. Only the second call's result is kept.
                        ErrorCode = CbwApi.Instance.CConfigScan(deviceID, (short)channelInfoList[i].Channel, 0, (int)channelInfoList[i].ExtendedCiInfo.DebounceTime, (int)channelInfoList[i].ExtendedCiInfo.DebounceMode,
                            (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, (int)channelInfoList[i].ExtendedCiInfo.MeasurementTickSize, channelInfoList[i].Channel);
                        CbwApi.Instance.CClear(deviceID, channelInfoList[i].Channel);
                        ErrorCode = CbwApi.Instance.CConfigScan(deviceID, (short)channelInfoList[i].Channel, (int)counterExtendedConfig, (int)channelInfoList[i].ExtendedCiInfo.DebounceTime, (int)channelInfoList[i].ExtendedCiInfo.DebounceMode,
                            (int)channelInfoList[i].ExtendedCiInfo.EdgeDetection, (int)channelInfoList[i].ExtendedCiInfo.MeasurementTickSize, channelInfoList[i].Channel);
                    }
                    if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                        // Encoder channels were already marked Configured above, so this clear and
                        // register-load block runs only for the other channel types.
                        if (!channelInfoList[i].ExtendedCiInfo.Configured) {
                            channelInfoList[i].ExtendedCiInfo.Configured = true;
                            CbwApi.Instance.CClear(deviceID, channelInfoList[i].Channel);
                            if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) == CompositeInputType.CompositeInputWithInternalCounter) {
                                CbwApi.Instance.CLoad32(deviceID, 900 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.MinLimitReg);
                                CbwApi.Instance.CLoad32(deviceID, 1000 + channelInfoList[i].Channel,
                                (uint)channelInfoList[i].ExtendedCiInfo.MaxLimitReg);
                                CbwApi.Instance.CLoad32(deviceID, 1100 + channelInfoList[i].Channel,
                                    (uint)channelInfoList[i].ExtendedCiInfo.OutputVal0Reg);
                                CbwApi.Instance.CLoad32(deviceID, 1200 + channelInfoList[i].Channel,
                                    (uint)channelInfoList[i].ExtendedCiInfo.OutputVal1Reg);
                                CbwApi.Instance.CLoad32(deviceID, channelInfoList[i].Channel,
                                    (uint)channelInfoList[i].ExtendedCiInfo.InitialCount);
                                channelInfoList[i].ExtendedCiInfo.Configured = true;
                            }
                        }
                    }
                }
            }
            int numOfConfigChannel = 0;
            for (int i = 0; i < channelCount; i++) {
                if (channelInfoList[i].ExtendedCiInfo.Configured) {
                    numOfConfigChannel++;
                }
            }
            if (numOfConfigChannel == channelCount)
                checkCounterConfiguration = false;
            //Set up the count information for up/down counters.
            m_maxVirtualCount = (long)Math.Pow(2, (double)VirtualCounterSize) - 1;
            double preCount = 0.0;
            for (int i = 0; i < scanSize; i++) {
                if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.CountEdges) {
                    ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[i].Channel, ref currentCount);
                    m_currentULCount[i] = currentCount;
                    preCount = this.GetVirtualCount(i, functionInfo, m_currentULCount[i], m_previousULCount[i]);
                    m_previousULCount[i] = m_currentULCount[i];
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency) {
                    if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) ==
                        CompositeInputType.CompositeInputWithInternalCounter) {
                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                    else {
                        // The pacer baseline is reset so that GetCounterMeasurement times this
                        // sample from zero. The caller's timeout applies.
                        previousSwPacerTicks = 0;
                        swPacerTargetTime = 1000.0 * channelInfoList[0].ExtendedCiInfo.MeasurementTime;
                        swPacerStopWatch.Reset();

                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                    if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) ==
                        CompositeInputType.CompositeInputWithInternalCounter) {
                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                    else {
                        previousSwPacerTicks = 0;
                        swPacerTargetTime = 1000.0 * channelInfoList[0].ExtendedCiInfo.MeasurementTime;
                        swPacerStopWatch.Reset();

                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                        // The measured rate is inverted into a period in the chosen units. A zero
                        // rate is left as 0 instead of dividing by zero.
                        if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.Seconds && preCount > 0) {
                            preCount = 1.0 / preCount;
                        }
                        else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MilliSeconds && preCount > 0) {
                            preCount = 1000.0 / preCount;
                        }
                        else if (channelInfoList[i].ExtendedCiInfo.PeriodUnits == PeriodUnits.MicroSeconds && preCount > 0) {
                            preCount = 1000000.0 / preCount;
                        }
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Encoder) {
                    // Mask 4 encoders go through the status-aware reader. Other encoders use
                    // GetCounterMeasurement unless the flag blocks them.
                    if (channelInfoList[i].Mask == 4) //3400 encoder
                    {
                        preCount = Get7266CountValue(i);
                    }
                    else if (!CyraTecDesigned)//quad (6k and USB quad) encoder
                    {
                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                }
                else if (channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.PulseWidth ||
                    channelInfoList[i].ExtendedCiInfo.MeasurementType == CounterMeasurement.Timing) {
                    // Pulse width and timing are measured here only on composite devices with an
                    // internal counter.
                    if (DaqDevInfoApi.Instance.GetCompositeInputType(deviceType) ==
                        CompositeInputType.CompositeInputWithInternalCounter) {
                        preCount = GetCounterMeasurement(i, timeOutValue, ref timedOut);
                    }
                }

                m_sampleScanTime = (decimal)System.DateTime.Now.Ticks / 10000000;
                m_sampleScanTime -= lvDateTimeSeconds;

                if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                    break;
                }
                // Types whose enum values lie from CountEdges through Timing are written straight
                // to scanData. Any other type writes 0.
                if (channelInfoList[i].ExtendedCiInfo.MeasurementType >= CounterMeasurement.CountEdges &&
                    channelInfoList[i].ExtendedCiInfo.MeasurementType <= CounterMeasurement.Timing) {
                    scanData[channelInfoList[i].DataIndex] = preCount;
                }
                else {
                    scanData[channelInfoList[i].DataIndex] = 0;
                }
            }

            if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors) {
                Status = GalsarenDaq.Status.Error;
                return;
            }

            ScanCount = 1;
            Status = GalsarenDaq.Status.Idle;
        }

        /// <summary>
        /// Maps the channel's tick-size setting to seconds per tick. Any unmatched value falls back
        /// to 20 microseconds. For example, 1000 ticks of 20.83 ns is about 20.83 µs.
        /// </summary>
        private double GetTickSize(GalsarenDaq.ChannelInfo ci)
        {
            double tickSize;
            if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick20Pt83ns) tickSize = 20.83e-9;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick208Pt3ns) tickSize = 208.3e-9;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick2083Pt3ns) tickSize = 2083.3e-9;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick20833Pt3ns) tickSize = 20.8333e-6;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick20ns) tickSize = 20e-9;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick200ns) tickSize = 200e-9;
            else if (ci.ExtendedCiInfo.MeasurementTickSize == MeasurementTickSizes.CtrTick2000ns) tickSize = 2e-6;
            else tickSize = 20e-6;

            return tickSize;
        }

        /// <summary>
        /// Reads the channel once, leaving the read's result in ErrorCode, and always returns true.
        /// Callers then mark Configured only if their own ErrorCode check passes.
        /// </summary>
        internal bool WaitForLoadValue(GalsarenDaq.ChannelInfo channelInfo, int preLoadCount, ref int previousULCount, out int currentCount) {
            currentCount = 0;
            // We read the count to verify that it has been loaded
            // but we do nothing with it, but we need to do something to 
            // make sure the read went through.
            ErrorCode = ulSynchronizer.CIn(deviceID, channelInfo.Channel, ref currentCount);
            return true;
        }

        /// <summary>
        /// Reads the status word and then the count; ErrorCode ends up holding only the count
        /// read's result. For a 16-bit counter the half range is 32767. Reading 65530 with the
        /// underflow bit set switches FromZero to FromMaxCount. Reading 10 with the overflow bit
        /// set switches back to FromZero. A jump upward from 5 to 65530 without the bit is treated
        /// as a missed underflow.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected double Get7266CountValue(int channelIndex) {
            int virtualCount = 0;
            ErrorCode = ulSynchronizer.CStatus(deviceID, channelInfoList[channelIndex].Channel, ref quadCounterStatus);
            ErrorCode = ulSynchronizer.CIn(deviceID, channelInfoList[channelIndex].Channel, ref virtualCount);

            /* The following logic copes with rollover of the quadrature counter.
             * The counter status bits flag underflow and overflow, and the angle
             * reference is switched accordingly. A missed underflow is detected
             * from a jump of more than half the maximum count.
             */
            if (m_encoderAngleReference[channelIndex] == EncoderAngleReference.FromZero && (quadCounterStatus & 1) != 0) {
                // on next underflow
                // take an underflow into consideration, and change angle reference.
                if (virtualCount > (functionInfo.maxCount / 2)) {
                    m_encoderAngleReference[channelIndex] = EncoderAngleReference.FromMaxCount;
                }
            }
            else if (m_encoderAngleReference[channelIndex] == EncoderAngleReference.FromMaxCount && (quadCounterStatus & 2) != 0) {
                // on next overflow
                // take an overflow into consideration, and change angle reference
                if (virtualCount < (functionInfo.maxCount / 2)) {
                    m_encoderAngleReference[channelIndex] = EncoderAngleReference.FromZero;
                }
            }
            else if (Math.Abs(virtualCount - m_previousEncoderCount[channelIndex]) > (functionInfo.maxCount / 2)
                && virtualCount > m_previousEncoderCount[channelIndex]) {
                // check to see if we missed an underflow, and then change angle reference
                m_encoderAngleReference[channelIndex] = EncoderAngleReference.FromMaxCount;
            }

            // The reading is kept for the next call's missed-underflow test.
            m_previousEncoderCount[channelIndex] = virtualCount;

            // Ticks units return the count unchanged. Otherwise the angle is taken against the
            // reference just updated.
            if (channelInfoList[channelIndex].ExtendedCiInfo.EncoderUnits == EncoderUnits.Ticks) {
                return virtualCount;
            }
            return GetEncoderAngle(channelInfoList[channelIndex], m_encoderAngleReference[channelIndex], virtualCount);
        }

        /// <summary>
        /// Adds a counter channel to the controller.
        /// </summary>
        /// <param name="channelInfo"></param>
        public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo) {
            // addNewGroup becomes true when an existing channel already shares this group. In that
            // case groupCount is not incremented at the end.
            bool addNewGroup = false;
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
            // The base add runs before any check. Each failed check below sets the error and
            // Status and returns without adding the channel.
            base.AddChannel(channelInfo);
            if (!FunctionSupported(GalsarenDaq.SupportMask.CiSupport)) {
                ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
                Status = GalsarenDaq.Status.Error;
                return;
            }

            if (!IsValidDevice(channelInfo.DeviceID)) {
                ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BoardNumberInvalid;
                Status = GalsarenDaq.Status.Error;
                return;
            }

            if (!GalsarenDaq.DeviceDetected(deviceID, false)) {
                ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.DeviceNotDetected;
                Status = GalsarenDaq.Status.Error;
                return;
            }

            if (channelInfo.Type != GalsarenDaq.ResourceType.CiChannel) {
                ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BadConfigurationInfo;
                Status = GalsarenDaq.Status.Error;
                return;
            }

            if (!ValidateChannel(channelInfo)) {
                Status = GalsarenDaq.Status.Error;
                return;
            }

            // In encoder mode, a mask 6 channel is rejected if any mask 6 channel already in the
            // list belongs to a different group.
            if (channelInfo.Mask == 6 && this.CounterMeasurement == CounterMeasurement.Encoder) {
                for (int i = 0; i < channelInfoList.Count; i++) {
                    if (channelInfoList[i].Mask == 6 && channelInfoList[i].GroupNumber != channelInfo.GroupNumber) {
                        ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.UsbCtrGroup1OnlyInEncoderMode;
                        Status = GalsarenDaq.Status.Error;
                        return;
                    }
                }
            }

            if (channelInfoList.Count == 0) {
                // The first channel must belong to group 0.
                if (channelInfo.GroupNumber > 0) {
                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.BadGroup;
                    Status = GalsarenDaq.Status.Error;
                    return;
                }
            }

            //Channel can not already be in added list.
            for (int i = 0; i < channelInfoList.Count; i++) {
                // A counter number can appear only once in the list.
                if (channelInfoList[i].Channel == channelInfo.Channel) {
                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.ChannelAlreadyAdded;
                    Status = GalsarenDaq.Status.Error;
                    return;
                }
            }

            for (int i = 0; i < channelInfoList.Count; i++) {
                if (channelInfoList[i].GroupNumber == channelInfo.GroupNumber) {
                    addNewGroup = true;
                    break;
                }
            }
            //Frequency and Period can not use a measurement time below the absolute minimum.
            if (channelInfo.ExtendedCiInfo.MeasurementType == CounterMeasurement.Frequency ||
                channelInfo.ExtendedCiInfo.MeasurementType == CounterMeasurement.Period) {
                // Frequency and period channels must have a measurement time of at least
                // absoluteMinimumMeasurementTime.
                if (channelInfo.ExtendedCiInfo.MeasurementTime < absoluteMinimumMeasurementTime) {
                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.MeasurementTimeTooShort;
                    Status = GalsarenDaq.Status.Error;
                    return;
                }
            }

            // DataIndex is the channel's position in the list, for example 2 for the third
            // channel. The readers use it to place values in scanData.
            channelInfo.DataIndex = channelInfoList.Count;
            channelInfoList.Add(channelInfo);
            taskDone = true;
            int numGroupInfo = groupInfoList.Count;
            // Group information is added only when the group number equals the current group
            // count, so groups must appear in order 0, 1, 2. A channel in group 3 while only two
            // groups exist adds no entry.
            if (groupInfoList.Count == channelInfo.GroupNumber) {
                groupInfoList.Add(new GalsarenDaq.GroupInfo
                    (channelInfo.GroupNumber, channelInfo.ExtendedCiInfo.MeasurementType));
            }
            if (!addNewGroup) {
                groupCount++;
            }
        }

        /// <summary>
        /// Only post-triggering is supported. It maps rising or falling edges and low or high
        /// levels to digital trigger events and calls the device with zero levels. Any other
        /// trigger type is sent with event 0. Pre-trigger returns PreTrigNotSupported without a
        /// device call.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        public override int SetTrigger() {
            int tType = 0;
            if (m_triggerMode == TriggerMode.Post) {
                if (m_basicTrigger.Type == BasicTriggerType.DigitalEdge) {
                    if (m_basicTrigger.Edge == TriggerEdge.Rising) {
                        tType = GalsarenDaq.DigitalTriggerEvent.DigitalBitRisingEdge;
                    }
                    else {
                        tType = GalsarenDaq.DigitalTriggerEvent.DigitalBitFallingEdge;
                    }
                }
                else if (m_basicTrigger.Type == BasicTriggerType.DigitalLevel) {
                    if (m_basicTrigger.DigitalLevel == DigitalLevel.Low) {
                        tType = GalsarenDaq.DigitalTriggerEvent.DigitalBitBelowThreshold;
                    }
                    else {
                        tType = GalsarenDaq.DigitalTriggerEvent.DigitalBitAboveThreshold;
                    }
                }
                return ulSynchronizer.SetTrigger(deviceID, tType, 0, 0);
            }
            else {
                return GalsarenDaq.ErrorInfo.ErrorCode.PreTrigNotSupported;
            }
        }

        public override bool ValidateTimingInfo(bool singleIO) {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;

            // The only timing rule is that single reads are refused in encoder mode, judged by the
            // controller-level measurement type.
            if (counterMeasurement == CounterMeasurement.Encoder) //encoder not allowed to do single I/O
            {
                if (singleIO) {
                    ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.AnalogSingleNotSupported;
                    return false;
                }
            }

            return true;
        }

        [System.Reflection.Obfuscation(Exclude = false, Feature = "default", StripAfterObfuscation = false)]
        protected override bool ValidateChannelType(GalsarenDaq.ResourceType type, GalsarenDaq.ChannelInfo channelInfo) {
            string channelName = channelInfo.Name;
            try {
                // The name must contain "ci" in any case, with an integer in the remaining text.
                // "CI12" becomes "12" and is valid. "Ci" alone leaves an empty string, and a name
                // without "ci" makes Remove fail; in both cases the exception is caught and false
                // is returned.
                System.Convert.ToInt32(channelName.Remove(channelName.ToLower().IndexOf("ci"), 2));
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Rejects mixing the two kinds of measurement. CountEdges channels are skipped. Because
        /// the timed test runs first, frequency, period, pulse width and timing count as timed, and
        /// only Encoder counts as paced. [Frequency, Period] is valid, while [Frequency, Encoder]
        /// returns false.
        /// </summary>
        public bool ValidateCounterMeasurementTypes() {
            int timedMeasurementCount = 0;
            int pacedMeasurementCount = 0;
            bool validated = false;

            foreach (GalsarenDaq.ChannelInfo ci in this.ChannelInfoList) {
                if (ci.ExtendedCiInfo.MeasurementType != CounterMeasurement.CountEdges) {
                    if (this.IsTimedMeasurement(ci.ExtendedCiInfo.MeasurementType)) {
                        ++timedMeasurementCount;
                    }
                    else if (this.IsPacedMeasurement(ci.ExtendedCiInfo.MeasurementType)) {
                        ++pacedMeasurementCount;
                    }
                }
            }

            if (pacedMeasurementCount == 0 && timedMeasurementCount == 0) {
                validated = true;
            }
            else if (pacedMeasurementCount == 0 && timedMeasurementCount > 0) {
                validated = true;
            }
            else if (pacedMeasurementCount > 0 && timedMeasurementCount == 0) {
                validated = true;
            }

            return validated;
        }

        private bool IsTimedMeasurement(CounterMeasurement counterMeasurement) {
            // CountEdges is listed as timed here, but the caller skips edge-count channels before
            // asking.
            if (counterMeasurement == CounterMeasurement.CountEdges) {
                return true;
            }
            else if (counterMeasurement == CounterMeasurement.Frequency ||
                     counterMeasurement == CounterMeasurement.Period ||
                     counterMeasurement == CounterMeasurement.PulseWidth ||
                     counterMeasurement == CounterMeasurement.Timing) {
                return true;
            }
            return false;
        }

        private bool IsPacedMeasurement(CounterMeasurement counterMeasurement) {
            // Edge counting is also listed as paced. Since the timed test answers first for every
            // type it accepts, only Encoder reaches this test and counts as paced.
            if (counterMeasurement == CounterMeasurement.CountEdges) {
                return true;
            }
            else if (counterMeasurement == CounterMeasurement.Encoder) {
                return true;
            }
            return false;
        }
    }
}
