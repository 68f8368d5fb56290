/*
 * Reads the driver's board configuration once into a cache and answers capability queries from it.
 * Load walks every board slot the driver reports and skips slots whose board type reads 0. For
 * each remaining board, ReadBoard fills a Board record through Get, which returns a per-item
 * fallback whenever a config read fails, and AddResources and AddTimerResources append that
 * board's entries to one flat resource list. Every board or resource lookup locks the boards
 * dictionary and calls Load first, so the first such call does the reading. A refresh clears and
 * rebuilds both tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ULx
{
   /// <summary>
   /// What the driver knows about its boards: resources, subsystem capabilities, composite support,
   /// DAC FIFO size and port configuration. Everything is read from the driver's board config
   /// items; callers lock on the instance while they query it.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class DaqDevInfoApi
   {
      /// <summary>
      /// Info types passed as the first argument of every config read; they select which table the
      /// item ids below index.
      /// </summary>
      private const int GLOBALINFO = 1;
      private const int BOARDINFO = 2;
      private const int DIGITALINFO = 3;
      private const int COUNTERINFO = 4;

      /// <summary>
      /// Config item ids: GINUMBOARDS is read with GLOBALINFO, the BI items with BOARDINFO, the DI
      /// items per port with DIGITALINFO, and CICTRTYPE per counter with COUNTERINFO.
      /// </summary>
      private const int GINUMBOARDS = 0x26;
      private const int BIBOARDTYPE = 0x1;
      private const int BINUMADCHANS = 0x7;
      private const int BIDINUMDEVS = 0x9;
      private const int BICINUMDEVS = 0xB;
      private const int BINUMDACHANS = 0xD;
      private const int BINUMTEMPCHANS = 0xD0;
      private const int BIADRES = 0x123;
      private const int BIDACRES = 0x124;
      private const int BIADNUMSERANGES = 0x13C;
      private const int BIADSERANGE = 0x13D;
      private const int BIADNUMTRIGTYPES = 0x13E;
      private const int BIADTRIGTYPE = 0x13F;
      private const int BIADMAXRATE = 0x140;
      private const int BIADMAXTHROUGHPUT = 0x141;
      private const int BIADHASPACER = 0x144;
      private const int BIDACHASPACER = 0x14B;
      private const int BIDACFIFOSIZE = 0x14D;
      private const int BIDACNUMRANGES = 0x14E;
      private const int BIDACDEVRANGE = 0x14F;
      private const int BIDISCANOPTIONS = 0x16F;
      private const int BIDOSCANOPTIONS = 0x170;
      private const int BICTRSCANOPTIONS = 0x171;
      private const int BIDAQISCANOPTIONS = 0x172;
      private const int BIDAQOSCANOPTIONS = 0x173;
      private const int DIDEVTYPE = 0x2;
      private const int DINUMBITS = 0x6;
      private const int DIINMASK = 0x8;
      private const int DIOUTMASK = 0x9;
      private const int CICTRTYPE = 0x2;
      // Number of timer (pulse) outputs; an item of the driver stand-in (listed in stubs/driver/config.c).
      private const int BINUMTIMERS = 0x408;

      // Pacing limits of the timer outputs, Hz.
      private const float TimerMinRate = 0.01f;
      /// <summary>
      /// Also reported as every timer's base clock by GetCounterOutputClockInfo.
      /// </summary>
      private const float TimerMaxRate = 1000000f;

      // Trigger types (driver values) that compare an analog input channel with a level.
      private const int TRIGABOVE = 0;
      /// <summary>
      /// A board supports analog channel triggers when its trigger type list holds either of these
      /// two values.
      /// </summary>
      private const int TRIGBELOW = 1;

      // Counter chip types (CICTRTYPE) and the count range they give.
      private const int CounterType7266 = 4;
      /// <summary>
      /// CounterMaxCount gives scan and measurement counters a 32-bit range, the 7266 type a 24-bit
      /// range, and any other type 65535.
      /// </summary>
      private const int CounterTypeScan = 6;
      private const int CounterTypeMeasurement = 7;

      /// <summary>
      /// Rate limits reported for software pacing. Counters and composite input get the lower 100
      /// cap, while the other functions get 1000.
      /// </summary>
      private const float MaxSoftwarePacedRate = 1000f;
      private const float MaxSoftwarePacedCounterRate = 100f;
      private const float MinSoftwarePacedRate = 0.001f;

      /// <summary>
      /// Created at type initialization; the private constructor keeps this the only instance.
      /// </summary>
      private static readonly DaqDevInfoApi instance = new DaqDevInfoApi();

      /// <summary>
      /// Boards keyed by driver board number, holding only slots with a nonzero board type. The
      /// dictionary is also the lock object for loading and all lookups.
      /// </summary>
      private readonly Dictionary<int, Board> boards = new Dictionary<int, Board>();
      /// <summary>
      /// Resources in load order. Per board these are analog inputs, AI ranges, trigger inputs,
      /// analog outputs, AO ranges, ports and bits, counters, then timers. GetResourceInfo indexes
      /// into this order.
      /// </summary>
      private readonly List<GalsarenDaq.ResourceInfo> resources = new List<GalsarenDaq.ResourceInfo>();
      /// <summary>
      /// True once Load has filled the tables; after that only a refresh makes Load read the driver
      /// again.
      /// </summary>
      private bool loaded;

      private DaqDevInfoApi()
      {
      }

      public static DaqDevInfoApi Instance
      {
         get { return instance; }
      }

      /// <summary>
      /// Number of resources of all boards; refresh reads the board table from the driver again.
      /// </summary>
      public int GetNumberOfResources(bool refresh)
      {
         lock (boards)
         {
            // With refresh set, both tables are rebuilt, so an index obtained before the call may
            // now name a different resource.
            Load(refresh);
            return resources.Count;
         }
      }

      public void GetResourceInfo(int index, ref GalsarenDaq.ResourceInfo resourceInfo)
      {
         lock (boards)
         {
            Load(false);
            // An index outside 0..count-1 makes the List indexer throw
            // ArgumentOutOfRangeException.
            resourceInfo = resources[index];
         }
      }

      /// <summary>All resources of all boards (a copy).</summary>
      internal GalsarenDaq.ResourceInfo[] GetResources()
      {
         lock (boards)
         {
            Load(false);
            return resources.ToArray();
         }
      }

      public void GetFunctionInfo(int boardNum, GalsarenDaq.FunctionType functionType, ref GalsarenDaq.FunctionInfo functionInfo)
      {
         // Starting from a default FunctionInfo means an unknown board, or a function type this
         // switch does not fill, returns default field values.
         functionInfo = new GalsarenDaq.FunctionInfo();
         Board board = FindBoard(boardNum);
         if (board == null)
         {
            return;
         }

         switch (functionType)
         {
            case GalsarenDaq.FunctionType.AiFunction:
               functionInfo.numberOfChannels = board.AiChannels;
               functionInfo.numberOfRanges = board.AiRanges.Length;
               // The shift is done in long so 32 bits still works. For example, 16 bits gives
               // 65535, and 32 bits gives 4294967295, which the unchecked int cast turns into -1.
               functionInfo.maxCount = (int)((1L << board.AiResolution) - 1);
               functionInfo.pacerSupport = board.AiPacer;
               functionInfo.maxHWPacedRate = board.AiMaxRate;
               // A hardware-paced minimum of 1 is reported only for boards with an AI pacer;
               // otherwise it is 0.
               functionInfo.minHWPacedRate = board.AiPacer ? 1f : 0f;
               functionInfo.maxThroughput = board.AiMaxThroughput;
               functionInfo.maxSWPacedRate = MaxSoftwarePacedRate;
               functionInfo.minSWPacedRate = MinSoftwarePacedRate;
               functionInfo.minBufferSize = 256;
               functionInfo.packetSize = 1;
               functionInfo.supportsSingleEnded = true;
               functionInfo.triggerSupport = board.AiTriggerTypes.Count > 0;
               // Trigger support means any trigger type is listed. Basic analog edge support needs
               // the above or below type specifically.
               functionInfo.basicAnalogEdgeTriggerSupport = board.AiTriggerTypes.Contains(TRIGABOVE) || board.AiTriggerTypes.Contains(TRIGBELOW);
               break;

            case GalsarenDaq.FunctionType.FT_TRIGINPUT:
               // Uses the same BINUMTEMPCHANS count that AddResources uses to create the Ti
               // trigger channel resources.
               functionInfo.numberOfChannels = board.TempChannels;
               functionInfo.maxSWPacedRate = MaxSoftwarePacedRate;
               functionInfo.minSWPacedRate = MinSoftwarePacedRate;
               functionInfo.packetSize = 1;
               break;

            case GalsarenDaq.FunctionType.FT_DAC:
               functionInfo.numberOfChannels = board.AoChannels;
               functionInfo.numberOfRanges = board.AoRanges.Length;
               functionInfo.maxCount = (int)((1L << board.AoResolution) - 1);
               functionInfo.pacerSupport = board.AoPacer;
               functionInfo.maxSWPacedRate = MaxSoftwarePacedRate;
               functionInfo.minSWPacedRate = MinSoftwarePacedRate;
               functionInfo.minOutputSampleCount = 1;
               functionInfo.packetSize = 1;
               break;

            case GalsarenDaq.FunctionType.DiFunction:
            case GalsarenDaq.FunctionType.DoFunction:
               // A port counts as an input channel when its input mask is nonzero and as an output
               // channel when its output mask is. A bidirectional port therefore counts for both
               // functions.
               bool input = functionType == GalsarenDaq.FunctionType.DiFunction;
               int ports = 0;
               foreach (Port port in board.Ports)
               {
                  if ((input ? port.InMask : port.OutMask) != 0)
                  {
                     ports++;
                  }
               }
               functionInfo.numberOfChannels = ports;
               functionInfo.pacerSupport = input ? board.DiPacer : board.DoPacer;
               functionInfo.maxSWPacedRate = MaxSoftwarePacedRate;
               functionInfo.minSWPacedRate = MinSoftwarePacedRate;
               functionInfo.minOutputSampleCount = 1;
               functionInfo.packetSize = 1;
               break;

            case GalsarenDaq.FunctionType.Ctr:
               functionInfo.numberOfChannels = board.CounterTypes.Length;
               // Only the first counter's type decides the maximum count. For example, a first
               // counter of the 7266 type gives 16777215.
               functionInfo.maxCount = board.CounterTypes.Length > 0 ? CounterMaxCount(board.CounterTypes[0]) : 0;
               functionInfo.countUp = true;
               functionInfo.pacerSupport = board.CtrPacer;
               functionInfo.maxSWPacedRate = MaxSoftwarePacedCounterRate;
               functionInfo.minSWPacedRate = MinSoftwarePacedRate;
               functionInfo.minBufferSize = 256;
               functionInfo.packetSize = 1;
               break;

            case GalsarenDaq.FunctionType.Compi:
               if (board.DaqInput)
               {
                  // One channel per analog input, per port and per counter. For example, 8 inputs,
                  // 2 ports and 4 counters give 14 channels.
                  functionInfo.numberOfChannels = board.AiChannels + board.Ports.Length + board.CounterTypes.Length;
                  functionInfo.maxSWPacedRate = MaxSoftwarePacedCounterRate;
                  // Composite input is paced in software here, so its rate limits are the software ones.
                  functionInfo.maxThroughput = MaxSoftwarePacedCounterRate;
                  functionInfo.maxHWPacedRate = MaxSoftwarePacedCounterRate;
                  functionInfo.minSWPacedRate = MinSoftwarePacedRate;
                  functionInfo.packetSize = 1;
                  functionInfo.compositeTriggerSupport = true;
               }
               break;

            case GalsarenDaq.FunctionType.Compo:
               if (board.DaqOutput)
               {
                  // Composite output counts analog outputs plus one channel per port, regardless
                  // of the port masks.
                  functionInfo.numberOfChannels = board.AoChannels + board.Ports.Length;
                  functionInfo.maxSWPacedRate = MaxSoftwarePacedRate;
                  functionInfo.minSWPacedRate = MinSoftwarePacedRate;
                  functionInfo.minOutputSampleCount = 1;
                  functionInfo.packetSize = 1;
               }
               break;

            case GalsarenDaq.FunctionType.Tmr:
               // Timer outputs report only a channel count and the fixed hardware rate range.
               functionInfo.numberOfChannels = board.Timers;
               functionInfo.minHWPacedRate = TimerMinRate;
               functionInfo.maxHWPacedRate = TimerMaxRate;
               break;

            default:
               break;
         }
      }

      /// <summary>
      /// 0 = no composite input; CompositeInputType.CompositeInputWithInternalCounter when the
      /// composite scan also reads the board's counters; 1 = composite input without counters.
      /// </summary>
      public int GetCompositeInputType(int productId)
      {
         // The first board found with a matching product id answers for that product.
         Board board = FindBoardByProduct(productId);
         if (board == null || !board.DaqInput)
         {
            return 0;
         }
         // A composite-input board with at least one counter gives 2; one without counters gives
         // 1.
         return board.CounterTypes.Length > 0 ? CompositeInputType.CompositeInputWithInternalCounter : 1;
      }

      public void GetCounterOutputClockInfo(int boardNum, ref GalsarenDaq.CounterOutputClockInfo clockInfo)
      {
         Board board = FindBoard(boardNum);
         // An unknown board gives zero-length arrays rather than null.
         int timers = board == null ? 0 : board.Timers;
         clockInfo.coBaseClock = new float[timers];
         clockInfo.coMinHWPacedRate = new float[timers];
         clockInfo.coMaxHWPacedRate = new float[timers];
         for (int i = 0; i < timers; i++)
         {
            // Every timer gets identical values: the base clock and the maximum rate are both
            // TimerMaxRate.
            clockInfo.coBaseClock[i] = TimerMaxRate;
            clockInfo.coMinHWPacedRate[i] = TimerMinRate;
            clockInfo.coMaxHWPacedRate[i] = TimerMaxRate;
         }
      }

      public int GetDACFifoSize(int productId)
      {
         Board board = FindBoardByProduct(productId);
         // Boards with an unreadable FIFO item also report 0 here, because ReadBoard falls back to
         // 0.
         return board == null ? 0 : board.DacFifoSize;
      }

      /// <summary>
      /// Direction of a digital port: 1 in only, 2 out only, 3 in or out (configured with
      /// DConfigPort), -1 unknown port.
      /// </summary>
      public int PortConfiguration(int boardNum, int portCode, int controllerType)
      {
         Board board = FindBoard(boardNum);
         // An unknown board and an unknown port code both end in -1.
         Port port = board == null ? null : board.FindPort(portCode);
         if (port == null)
         {
            return -1;
         }
         // These are the same masks that AddResources uses to flag a port as bitwise configurable
         // when both are nonzero. A port with both masks 0 also returns -1.
         if (port.InMask != 0 && port.OutMask != 0)
         {
            return 3;
         }
         if (port.InMask != 0)
         {
            return 1;
         }
         return port.OutMask != 0 ? 2 : -1;
      }

      public bool SupportsAnalogInputChannelTrigger(int productId)
      {
         Board board = FindBoardByProduct(productId);
         // Same test that GetFunctionInfo uses for basicAnalogEdgeTriggerSupport, but looked up by
         // product id instead of board number.
         return board != null && (board.AiTriggerTypes.Contains(TRIGABOVE) || board.AiTriggerTypes.Contains(TRIGBELOW));
      }

      public bool SupportsHardwareCounterMeasurements(int deviceType)
      {
         Board board = FindBoardByProduct(deviceType);
         // The given value is matched against board product ids. The result is true when any
         // counter of that board has the measurement type.
         return board != null && Array.IndexOf(board.CounterTypes, CounterTypeMeasurement) >= 0;
      }

      // ---- used by the controllers ----

      /// <summary>Product id of the board, 0 when the driver has no board at that number.</summary>
      internal int GetProductId(int boardNum, bool refresh)
      {
         lock (boards)
         {
            Load(refresh);
            Board board;
            // 0 also means "no board", matching Load, which skips slots whose board type reads 0.
            return boards.TryGetValue(boardNum, out board) ? board.ProductId : 0;
         }
      }

      internal bool HasCompositeInput(int boardNum)
      {
         Board board = FindBoard(boardNum);
         return board != null && board.DaqInput;
      }

      /// <summary>Range codes of the board's analog inputs, or outputs.</summary>
      internal int[] GetRangeCodes(int boardNum, bool output)
      {
         Board board = FindBoard(boardNum);
         if (board == null)
         {
            return new int[0];
         }
         // Returns the cached array itself, not a copy. An unknown board gives an empty array.
         return output ? board.AoRanges : board.AiRanges;
      }

      internal int GetAiResolution(int boardNum)
      {
         Board board = FindBoard(boardNum);
         // An unknown board gets the same 16-bit default that ReadBoard uses when the resolution
         // item cannot be read.
         return board == null ? 16 : board.AiResolution;
      }

      /// <summary>Port code and bit of a board-wide bit number, false when there is no such bit.</summary>
      internal bool GetBitPort(int boardNum, int bitNumber, out int portCode, out int bitInPort)
      {
         portCode = 0;
         bitInPort = 0;
         Board board = FindBoard(boardNum);
         if (board == null)
         {
            return false;
         }
         // Bits are numbered across ports in port order. For example, with an 8-bit and a 4-bit
         // port, bit 10 maps to the second port's bit 2 (10 - 8), while bit 12 returns false.
         int first = 0;
         foreach (Port port in board.Ports)
         {
            if (bitNumber < first + port.Bits)
            {
               portCode = port.Code;
               bitInPort = bitNumber - first;
               return true;
            }
            first += port.Bits;
         }
         return false;
      }

      /// <summary>Lower and upper limit of a driver range code (volts or mA).</summary>
      internal static void GetRangeLimits(int rangeCode, out float lower, out float upper)
      {
         // Unlisted codes fall back to ±10 V, the same limits as code 1, which AddResources also
         // uses when a board has no range list.
         switch (rangeCode)
         {
            case 0: lower = -5f; upper = 5f; break;           // BIP5V
            case 1: lower = -10f; upper = 10f; break;         // BIP10V
            case 2: lower = -2.5f; upper = 2.5f; break;       // BIP2PT5V
            case 3: lower = -1.25f; upper = 1.25f; break;     // BIP1PT25V
            case 4: lower = -1f; upper = 1f; break;           // BIP1V
            case 14: lower = -2f; upper = 2f; break;          // BIP2V
            case 15: lower = -20f; upper = 20f; break;        // BIP20V
            case 100: lower = 0f; upper = 10f; break;         // UNI10V
            case 101: lower = 0f; upper = 5f; break;          // UNI5V
            case 102: lower = 0f; upper = 2.5f; break;        // UNI2PT5V
            case 200: lower = 4f; upper = 20f; break;         // MA4TO20
            case 204: lower = 0f; upper = 20f; break;         // MA0TO20
            default: lower = -10f; upper = 10f; break;
         }
      }

      /// <summary>
      /// Count range by counter chip type. The 32-bit types return -1 because 4294967295 does not
      /// fit an int; AddResources casts it back through uint.
      /// </summary>
      private static int CounterMaxCount(int counterType)
      {
         if (counterType == CounterTypeScan || counterType == CounterTypeMeasurement)
         {
            return -1; // 32-bit: 4294967295 as an int
         }
         if (counterType == CounterType7266)
         {
            return 16777215;
         }
         return 65535;
      }

      private Board FindBoard(int boardNum)
      {
         // Returns null for board numbers whose slot was skipped or lies beyond the driver's board
         // count.
         lock (boards)
         {
            Load(false);
            Board board;
            return boards.TryGetValue(boardNum, out board) ? board : null;
         }
      }

      private Board FindBoardByProduct(int productId)
      {
         lock (boards)
         {
            Load(false);
            // Linear search over the cached boards; the first match in dictionary enumeration
            // order is returned.
            foreach (Board board in boards.Values)
            {
               if (board.ProductId == productId)
               {
                  return board;
               }
            }
            return null;
         }
      }

      private void Load(bool refresh)
      {
         // Later calls return at once unless refresh is set.
         if (loaded && !refresh)
         {
            return;
         }
         // Clearing first means a refresh drops boards that are no longer reported instead of
         // keeping stale entries.
         boards.Clear();
         resources.Clear();
         // A failed read of the board count gives 0 slots. Both tables then stay empty but are
         // still marked loaded.
         int slots = Get(GLOBALINFO, 0, 0, GINUMBOARDS, 0);
         for (int boardNum = 0; boardNum < slots; boardNum++)
         {
            int productId = Get(BOARDINFO, boardNum, 0, BIBOARDTYPE, 0);
            // Empty or unreadable slots are skipped, so the board numbers in the dictionary need
            // not be contiguous.
            if (productId == 0)
            {
               continue;
            }
            Board board = ReadBoard(boardNum, productId);
            boards[boardNum] = board;
            AddResources(board);
            // Timer resources come right after the board's other resources, so each board's
            // entries stay together in the list.
            AddTimerResources(board);
         }
         loaded = true;
      }

      /// <summary>
      /// Reads one config item. Any nonzero driver return code yields the fallback, so a failed
      /// read looks the same as a missing item.
      /// </summary>
      private static int Get(int infoType, int boardNum, int devNum, int item, int fallback)
      {
         int value = 0;
         return CbwApi.Instance.GetConfig(infoType, boardNum, devNum, item, ref value) == 0 ? value : fallback;
      }

      private static Board ReadBoard(int boardNum, int productId)
      {
         Board board = new Board();
         board.BoardNum = boardNum;
         board.ProductId = productId;
         board.AiChannels = Get(BOARDINFO, boardNum, 0, BINUMADCHANS, 0);
         // Unreadable resolutions default to 16 bits; every other count defaults to 0 and every
         // flag to false.
         board.AiResolution = Get(BOARDINFO, boardNum, 0, BIADRES, 16);
         board.AiRanges = ReadList(boardNum, BIADNUMSERANGES, BIADSERANGE);
         board.AiPacer = Get(BOARDINFO, boardNum, 0, BIADHASPACER, 0) != 0;
         board.AiMaxRate = Get(BOARDINFO, boardNum, 0, BIADMAXRATE, 0);
         board.AiMaxThroughput = Get(BOARDINFO, boardNum, 0, BIADMAXTHROUGHPUT, 0);
         board.AiTriggerTypes = new List<int>(ReadList(boardNum, BIADNUMTRIGTYPES, BIADTRIGTYPE));
         board.TempChannels = Get(BOARDINFO, boardNum, 0, BINUMTEMPCHANS, 0);
         board.AoChannels = Get(BOARDINFO, boardNum, 0, BINUMDACHANS, 0);
         board.AoResolution = Get(BOARDINFO, boardNum, 0, BIDACRES, 16);
         board.AoRanges = ReadList(boardNum, BIDACNUMRANGES, BIDACDEVRANGE);
         board.AoPacer = Get(BOARDINFO, boardNum, 0, BIDACHASPACER, 0) != 0;
         board.DacFifoSize = Get(BOARDINFO, boardNum, 0, BIDACFIFOSIZE, 0);
         // The digital, counter and composite scan flags only record whether the scan options item
         // is nonzero.
         board.DiPacer = Get(BOARDINFO, boardNum, 0, BIDISCANOPTIONS, 0) != 0;
         board.DoPacer = Get(BOARDINFO, boardNum, 0, BIDOSCANOPTIONS, 0) != 0;
         board.CtrPacer = Get(BOARDINFO, boardNum, 0, BICTRSCANOPTIONS, 0) != 0;
         board.DaqInput = Get(BOARDINFO, boardNum, 0, BIDAQISCANOPTIONS, 0) != 0;
         board.DaqOutput = Get(BOARDINFO, boardNum, 0, BIDAQOSCANOPTIONS, 0) != 0;
         // Timer count, which drives both the Tmr function info and the Co resources.
         board.Timers = Get(BOARDINFO, boardNum, 0, BINUMTIMERS, 0);

         int portCount = Get(BOARDINFO, boardNum, 0, BIDINUMDEVS, 0);
         board.Ports = new Port[portCount];
         for (int i = 0; i < portCount; i++)
         {
            Port port = new Port();
            port.Code = Get(DIGITALINFO, boardNum, i, DIDEVTYPE, 0);
            // Per-port items use the port index as the device number. A port whose bit count can't
            // be read is taken as 8 bits.
            port.Bits = Get(DIGITALINFO, boardNum, i, DINUMBITS, 8);
            port.InMask = Get(DIGITALINFO, boardNum, i, DIINMASK, 0);
            port.OutMask = Get(DIGITALINFO, boardNum, i, DIOUTMASK, 0);
            board.Ports[i] = port;
         }

         int counterCount = Get(BOARDINFO, boardNum, 0, BICINUMDEVS, 0);
         board.CounterTypes = new int[counterCount];
         for (int i = 0; i < counterCount; i++)
         {
            // Counter types use the counter index as the device number; an unreadable type reads
            // as 0, which CounterMaxCount maps to 65535.
            board.CounterTypes[i] = Get(COUNTERINFO, boardNum, i, CICTRTYPE, 0);
         }
         return board;
      }

      private static int[] ReadList(int boardNum, int countItem, int elementItem)
      {
         int count = Get(BOARDINFO, boardNum, 0, countItem, 0);
         // A negative count read from the driver is clamped to an empty list.
         int[] list = new int[Math.Max(count, 0)];
         for (int i = 0; i < list.Length; i++)
         {
            // Each element is read with its index as the device number; an unreadable element
            // becomes 0.
            list[i] = Get(BOARDINFO, boardNum, i, elementItem, 0);
         }
         return list;
      }

      private void AddResources(Board board)
      {
         float lower, upper;
         // Every channel resource carries the limits of the board's first range. With no range
         // list, code 1 (±10 V) is used.
         int firstAiRange = board.AiRanges.Length > 0 ? board.AiRanges[0] : 1;
         GetRangeLimits(firstAiRange, out lower, out upper);
         for (int i = 0; i < board.AiChannels; i++)
         {
            Add(board, GalsarenDaq.ResourceType.AD_CHAN, "Ai" + Num(i), i, -1, lower, upper, false);
         }
         foreach (int range in board.AiRanges)
         {
            GetRangeLimits(range, out lower, out upper);
            // Range resources use the range code both as their code and in their name, for example
            // AiRange1.
            Add(board, GalsarenDaq.ResourceType.AD_RANGE, "AiRange" + Num(range), range, -1, lower, upper, false);
         }
         for (int i = 0; i < board.TempChannels; i++)
         {
            Add(board, GalsarenDaq.ResourceType.ATRIG_CHAN, "Ti" + Num(i), i, -1, 0f, 0f, false);
         }
         int firstAoRange = board.AoRanges.Length > 0 ? board.AoRanges[0] : 1;
         GetRangeLimits(firstAoRange, out lower, out upper);
         for (int i = 0; i < board.AoChannels; i++)
         {
            Add(board, GalsarenDaq.ResourceType.AO_CHAN, "Ao" + Num(i), i, -1, lower, upper, false);
         }
         foreach (int range in board.AoRanges)
         {
            GetRangeLimits(range, out lower, out upper);
            Add(board, GalsarenDaq.ResourceType.DA_RANGE, "AoRange" + Num(range), range, -1, lower, upper, false);
         }

         int firstBit = 0;
         foreach (Port port in board.Ports)
         {
            // Mask of all bits in the port. For example, an 8-bit port gives 255, and a 32-bit
            // port gives -1 after the long result is cast to int.
            int portMask = (int)((1L << port.Bits) - 1);
            bool configurable = port.InMask != 0 && port.OutMask != 0;
            string portName = "Port" + Num(port.Code);
            // A bidirectional port gets both a DI_PORT and a DIO_PORT resource with the same name
            // and code.
            if (port.InMask != 0)
            {
               Add(board, GalsarenDaq.ResourceType.DI_PORT, portName, port.Code, portMask, 0f, portMask, configurable);
            }
            if (port.OutMask != 0)
            {
               Add(board, GalsarenDaq.ResourceType.DIO_PORT, portName, port.Code, portMask, 0f, portMask, configurable);
            }
            for (int bit = 0; bit < port.Bits; bit++)
            {
               // Bit names number bits across the board, while each bit's code is its port code
               // and its mask selects the bit within that port. For example, bit 1 of a second
               // 8-bit port becomes Dio9 with mask 2.
               string bitName = "Dio" + Num(firstBit + bit);
               if ((port.InMask & (1 << bit)) != 0)
               {
                  Add(board, GalsarenDaq.ResourceType.DI_CHAN, bitName, port.Code, 1 << bit, 0f, 1f, configurable);
               }
               if ((port.OutMask & (1 << bit)) != 0)
               {
                  Add(board, GalsarenDaq.ResourceType.DIO_CHAN, bitName, port.Code, 1 << bit, 0f, 1f, configurable);
               }
            }
            // Keeps the board-wide bit numbering consistent with GetBitPort, which sums port
            // widths the same way.
            firstBit += port.Bits;
         }

         // The mask field of a counter resource holds its chip type. The upper limit casts
         // CounterMaxCount through uint, so the 32-bit types' -1 becomes 4294967295.
         for (int i = 0; i < board.CounterTypes.Length; i++)
         {
            // Counter resources must be named "Ci<n>": the counter controller and the caps code
            // take the counter number from the name.
            Add(board, GalsarenDaq.ResourceType.CEVENTCOUNTER, "Ci" + Num(i), i, board.CounterTypes[i], 0f, (float)(uint)CounterMaxCount(board.CounterTypes[i]), false);
         }
      }

      private void AddTimerResources(Board board)
      {
         // Each timer resource has code i and mask 0, and its limits are the pacing rate range
         // rather than a value range.
         for (int i = 0; i < board.Timers; i++)
         {
            // Named "Co<n>": the caps code reads the number from the third character on.
            Add(board, GalsarenDaq.ResourceType.CCOUNTER_CHAN, "Co" + Num(i), i, 0, TimerMinRate, TimerMaxRate, false);
         }
      }

      /// <summary>
      /// Appends one resource. deviceID is the driver board number, and the bitwise flag marks
      /// resources of ports usable in both directions.
      /// </summary>
      private void Add(Board board, GalsarenDaq.ResourceType type, string name, int code, int mask, float lower, float upper, bool bitwise)
      {
         GalsarenDaq.ResourceInfo info = new GalsarenDaq.ResourceInfo();
         info.deviceID = board.BoardNum;
         info.type = type;
         info.name = name;
         info.code = code;
         info.mask = mask;
         info.lowerLimit = lower;
         info.upperLimit = upper;
         info.bitwiseConfigurable = bitwise;
         resources.Add(info);
      }

      private static string Num(int value)
      {
         // Invariant culture keeps generated names such as Ai10 independent of the current
         // culture.
         return value.ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// One digital port. A nonzero mask marks a direction as available, and the mask bits mark
      /// which bits support it.
      /// </summary>
      private class Port
      {
         public int Code;
         public int Bits;
         public int InMask;
         public int OutMask;
      }

      /// <summary>
      /// One board's config values as read by ReadBoard. The fields are filled once per load and
      /// are then only read.
      /// </summary>
      private class Board
      {
         public int BoardNum;
         public int ProductId;
         public int AiChannels;
         public int AiResolution;
         public int[] AiRanges;
         public bool AiPacer;
         public float AiMaxRate;
         public float AiMaxThroughput;
         public List<int> AiTriggerTypes;
         public int TempChannels;
         public int AoChannels;
         public int AoResolution;
         public int[] AoRanges;
         public bool AoPacer;
         public int DacFifoSize;
         public bool DiPacer;
         public bool DoPacer;
         public bool CtrPacer;
         public bool DaqInput;
         public bool DaqOutput;
         public Port[] Ports;
         public int[] CounterTypes;
         public int Timers;

         /// <summary>
         /// Matches the driver port code, not the array index, and returns null when no port
         /// matches.
         /// </summary>
         public Port FindPort(int code)
         {
            foreach (Port port in Ports)
            {
               if (port.Code == code)
               {
                  return port;
               }
            }
            return null;
         }
      }
   }
}
