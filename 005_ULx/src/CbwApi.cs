/*
 * Wraps the native data-acquisition driver in one shared instance. Each method forwards its call
 * to the 32-bit or the 64-bit import set, chosen by the process bitness at call time. Both import
 * sets declare the same entry points and differ only in the library name, so a process only ever
 * binds the library that matches its bitness. Most wrappers pass their arguments and the returned
 * error code through unchanged. The exceptions: GetErrMsg turns a failed lookup into an empty
 * string, GetIOStatus maps the native status number to GalsarenDaq.Status, and VIn and VOut supply
 * the options argument themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ULx
{
   /// <summary>
   /// The native driver calls. The driver is cbw64.dll in a 64-bit process and cbw32.dll
   /// otherwise; every call returns the driver's error code (0 = no error).
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CbwApi
   {
      /// <summary>
      /// Created once at type initialization. The private constructor leaves Instance as the only
      /// way to reach it.
      /// </summary>
      private static readonly CbwApi instance = new CbwApi();

      private CbwApi()
      {
      }

      public static CbwApi Instance
      {
         get { return instance; }
      }

      /// <summary>
      /// Read on every call, but it cannot change within a process, so all calls of one process go
      /// to the same library.
      /// </summary>
      private static bool Is64
      {
         get { return Environment.Is64BitProcess; }
      }

      /// <summary>
      /// Returns the driver's code; the configuration value comes back through configVal.
      /// </summary>
      public int GetConfig(int infoType, int boardNum, int devNum, int configItem, ref int configVal)
      {
         return Is64 ? Native64.cbGetConfig(infoType, boardNum, devNum, configItem, ref configVal)
                     : Native32.cbGetConfig(infoType, boardNum, devNum, configItem, ref configVal);
      }

      /// <summary>
      /// The driver writes into a 256-character buffer. Any nonzero result returns an empty string
      /// instead of whatever text the buffer holds.
      /// </summary>
      public string GetErrMsg(int errorCode)
      {
         StringBuilder text = new StringBuilder(256);
         int result = Is64 ? Native64.cbGetErrMsg(errorCode, text) : Native32.cbGetErrMsg(errorCode, text);
         return result == 0 ? text.ToString() : string.Empty;
      }

      public int GetIOStatus(int boardNum, ref GalsarenDaq.Status status, ref int curCount, ref int curIndex, int functionType)
      {
         // The native status arrives as an int. A value of 1 maps to Running and any other value
         // to Idle, so 0 becomes Idle.
         int nativeStatus = 0;
         int result = Is64 ? Native64.cbGetIOStatus(boardNum, ref nativeStatus, ref curCount, ref curIndex, functionType)
                           : Native32.cbGetIOStatus(boardNum, ref nativeStatus, ref curCount, ref curIndex, functionType);
         // On a driver error, status is left as the caller passed it. curCount and curIndex go
         // straight to the driver and are not guarded this way.
         if (result == 0)
         {
            status = nativeStatus == 1 ? GalsarenDaq.Status.Running : GalsarenDaq.Status.Idle;
         }
         return result;
      }

      /// <summary>
      /// Ends a background operation of the given function type on the board, returning the
      /// driver's code.
      /// </summary>
      public int StopIOBackground(int boardNum, int functionType)
      {
         return Is64 ? Native64.cbStopIOBackground(boardNum, functionType) : Native32.cbStopIOBackground(boardNum, functionType);
      }

      /// <summary>
      /// rate is passed by ref so the driver can hand back the rate it applied. memHandle is the
      /// native buffer the scan writes into.
      /// </summary>
      public int AInScan(int boardNum, int lowChan, int highChan, int count, ref int rate, int range, IntPtr memHandle, int options)
      {
         return Is64 ? Native64.cbAInScan(boardNum, lowChan, highChan, count, ref rate, range, memHandle, options)
                     : Native32.cbAInScan(boardNum, lowChan, highChan, count, ref rate, range, memHandle, options);
      }

      /// <summary>
      /// The trailing options argument is 0 on both paths, and the reading comes back through
      /// value.
      /// </summary>
      public int VIn(int boardNum, int chan, int range, ref float value)
      {
         return Is64 ? Native64.cbVIn(boardNum, chan, range, ref value, 0) : Native32.cbVIn(boardNum, chan, range, ref value, 0);
      }

      /// <summary>
      /// Uses the same fixed options of 0 as VIn. The value is single precision, so callers narrow
      /// their doubles before calling.
      /// </summary>
      public int VOut(int boardNum, int chan, int range, float value)
      {
         return Is64 ? Native64.cbVOut(boardNum, chan, range, value, 0) : Native32.cbVOut(boardNum, chan, range, value, 0);
      }

      /// <summary>
      /// Port type and direction codes are forwarded unchanged to the driver.
      /// </summary>
      public int DConfigPort(int boardNum, int portType, int direction)
      {
         return Is64 ? Native64.cbDConfigPort(boardNum, portType, direction) : Native32.cbDConfigPort(boardNum, portType, direction);
      }

      /// <summary>
      /// Port values travel as 16-bit unsigned numbers, both for reading and for writing.
      /// </summary>
      public int DIn(int boardNum, int portType, ref ushort value)
      {
         return Is64 ? Native64.cbDIn(boardNum, portType, ref value) : Native32.cbDIn(boardNum, portType, ref value);
      }

      public int DOut(int boardNum, int portType, ushort value)
      {
         return Is64 ? Native64.cbDOut(boardNum, portType, value) : Native32.cbDOut(boardNum, portType, value);
      }

      /// <summary>
      /// Returns the count as an unsigned 32-bit value; CIn64 below returns the 64-bit form through
      /// a ulong.
      /// </summary>
      public int CIn32(int boardNum, int counterNum, ref uint count)
      {
         return Is64 ? Native64.cbCIn32(boardNum, counterNum, ref count) : Native32.cbCIn32(boardNum, counterNum, ref count);
      }

      public int CIn64(int boardNum, int counterNum, ref ulong count)
      {
         return Is64 ? Native64.cbCIn64(boardNum, counterNum, ref count) : Native32.cbCIn64(boardNum, counterNum, ref count);
      }

      /// <summary>
      /// regNum selects the register that receives the load value.
      /// </summary>
      public int CLoad32(int boardNum, int regNum, uint loadValue)
      {
         return Is64 ? Native64.cbCLoad32(boardNum, regNum, loadValue) : Native32.cbCLoad32(boardNum, regNum, loadValue);
      }

      /// <summary>
      /// The composite input controller calls this so that its scan counters start at zero.
      /// </summary>
      public int CClear(int boardNum, int counterNum)
      {
         return Is64 ? Native64.cbCClear(boardNum, counterNum) : Native32.cbCClear(boardNum, counterNum);
      }

      /// <summary>
      /// All configuration codes are forwarded as given; none is checked here.
      /// </summary>
      public int CConfigScan(int boardNum, int counterNum, int mode, int debounceTime, int debounceMode, int edgeDetection, int tickSize, int mapCounter)
      {
         return Is64 ? Native64.cbCConfigScan(boardNum, counterNum, mode, debounceTime, debounceMode, edgeDetection, tickSize, mapCounter)
                     : Native32.cbCConfigScan(boardNum, counterNum, mode, debounceTime, debounceMode, edgeDetection, tickSize, mapCounter);
      }

      /// <summary>
      /// The three chip-specific configuration calls differ only in their parameter sets, and each
      /// forwards every argument unchanged.
      /// </summary>
      public int C8254Config(int boardNum, int counterNum, int config)
      {
         return Is64 ? Native64.cbC8254Config(boardNum, counterNum, config) : Native32.cbC8254Config(boardNum, counterNum, config);
      }

      public int C9513Config(int boardNum, int counterNum, int gateControl, int counterEdge, int countSource, int specialGate, int reload, int recycleMode, int bcdMode, int countDirection, int outputControl)
      {
         return Is64 ? Native64.cbC9513Config(boardNum, counterNum, gateControl, counterEdge, countSource, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl)
                     : Native32.cbC9513Config(boardNum, counterNum, gateControl, counterEdge, countSource, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl);
      }

      public int C7266Config(int boardNum, int counterNum, int quadrature, int countingMode, int dataEncoding, int indexMode, int invertIndex, int flagPins, int gateEnable)
      {
         return Is64 ? Native64.cbC7266Config(boardNum, counterNum, quadrature, countingMode, dataEncoding, indexMode, invertIndex, flagPins, gateEnable)
                     : Native32.cbC7266Config(boardNum, counterNum, quadrature, countingMode, dataEncoding, indexMode, invertIndex, flagPins, gateEnable);
      }

      /// <summary>
      /// statusBits receives the counter's status word through ref.
      /// </summary>
      public int CStatus(int boardNum, int counterNum, ref uint statusBits)
      {
         return Is64 ? Native64.cbCStatus(boardNum, counterNum, ref statusBits) : Native32.cbCStatus(boardNum, counterNum, ref statusBits);
      }

      /// <summary>
      /// Thresholds are integers, so trigger levels must be converted before this call.
      /// </summary>
      public int SetTrigger(int boardNum, int trigType, int lowThreshold, int highThreshold)
      {
         return Is64 ? Native64.cbSetTrigger(boardNum, trigType, lowThreshold, highThreshold) : Native32.cbSetTrigger(boardNum, trigType, lowThreshold, highThreshold);
      }

      /// <summary>
      /// Counter counterpart of AInScan: it takes a counter range, a sample count, a rate passed by
      /// ref and a native buffer handle.
      /// </summary>
      public int CInScan(int boardNum, int firstCtr, int lastCtr, int count, ref int rate, IntPtr memHandle, int options)
      {
         return Is64 ? Native64.cbCInScan(boardNum, firstCtr, lastCtr, count, ref rate, memHandle, options)
                     : Native32.cbCInScan(boardNum, firstCtr, lastCtr, count, ref rate, memHandle, options);
      }

      /// <summary>
      /// Imports from the 64-bit library. The runtime loads a DllImport library on the first call
      /// of one of its methods, so a 32-bit process never loads this one.
      /// </summary>
      private static class Native64
      {
         private const string Dll = "cbw64.dll";
         [DllImport(Dll)] internal static extern int cbGetConfig(int infoType, int boardNum, int devNum, int configItem, ref int configVal);
         /// <summary>
         /// CharSet.Ansi marshals the StringBuilder as an in/out narrow-character buffer whose size
         /// is the builder's capacity.
         /// </summary>
         [DllImport(Dll, CharSet = CharSet.Ansi)] internal static extern int cbGetErrMsg(int errCode, StringBuilder errMsg);
         /// <summary>
         /// status is the raw native number that GetIOStatus maps.
         /// </summary>
         [DllImport(Dll)] internal static extern int cbGetIOStatus(int boardNum, ref int status, ref int curCount, ref int curIndex, int functionType);
         [DllImport(Dll)] internal static extern int cbStopIOBackground(int boardNum, int functionType);
         [DllImport(Dll)] internal static extern int cbAInScan(int boardNum, int lowChan, int highChan, int count, ref int rate, int range, IntPtr memHandle, int options);
         [DllImport(Dll)] internal static extern int cbVIn(int boardNum, int chan, int range, ref float dataValue, int options);
         [DllImport(Dll)] internal static extern int cbVOut(int boardNum, int chan, int range, float dataValue, int options);
         [DllImport(Dll)] internal static extern int cbDConfigPort(int boardNum, int portType, int direction);
         [DllImport(Dll)] internal static extern int cbDIn(int boardNum, int portType, ref ushort dataValue);
         [DllImport(Dll)] internal static extern int cbDOut(int boardNum, int portType, ushort dataValue);
         [DllImport(Dll)] internal static extern int cbCIn32(int boardNum, int counterNum, ref uint count);
         [DllImport(Dll)] internal static extern int cbCIn64(int boardNum, int counterNum, ref ulong count);
         [DllImport(Dll)] internal static extern int cbCLoad32(int boardNum, int regNum, uint loadValue);
         [DllImport(Dll)] internal static extern int cbCClear(int boardNum, int counterNum);
         [DllImport(Dll)] internal static extern int cbCConfigScan(int boardNum, int counterNum, int mode, int debounceTime, int debounceMode, int edgeDetection, int tickSize, int mapCounter);
         [DllImport(Dll)] internal static extern int cbC8254Config(int boardNum, int counterNum, int config);
         [DllImport(Dll)] internal static extern int cbC9513Config(int boardNum, int counterNum, int gateControl, int counterEdge, int countSource, int specialGate, int reload, int recycleMode, int bcdMode, int countDirection, int outputControl);
         [DllImport(Dll)] internal static extern int cbC7266Config(int boardNum, int counterNum, int quadrature, int countingMode, int dataEncoding, int indexMode, int invertIndex, int flagPins, int gateEnable);
         [DllImport(Dll)] internal static extern int cbCStatus(int boardNum, int counterNum, ref uint statusBits);
         [DllImport(Dll)] internal static extern int cbSetTrigger(int boardNum, int trigType, int lowThreshold, int highThreshold);
         [DllImport(Dll)] internal static extern int cbCInScan(int boardNum, int firstCtr, int lastCtr, int count, ref int rate, IntPtr memHandle, int options);
      }

      /// <summary>
      /// Mirror of Native64 for the 32-bit library. A signature changed in one class must change in
      /// the other, because each wrapper calls both with the same arguments.
      /// </summary>
      private static class Native32
      {
         private const string Dll = "cbw32.dll";
         [DllImport(Dll)] internal static extern int cbGetConfig(int infoType, int boardNum, int devNum, int configItem, ref int configVal);
         [DllImport(Dll, CharSet = CharSet.Ansi)] internal static extern int cbGetErrMsg(int errCode, StringBuilder errMsg);
         [DllImport(Dll)] internal static extern int cbGetIOStatus(int boardNum, ref int status, ref int curCount, ref int curIndex, int functionType);
         [DllImport(Dll)] internal static extern int cbStopIOBackground(int boardNum, int functionType);
         [DllImport(Dll)] internal static extern int cbAInScan(int boardNum, int lowChan, int highChan, int count, ref int rate, int range, IntPtr memHandle, int options);
         [DllImport(Dll)] internal static extern int cbVIn(int boardNum, int chan, int range, ref float dataValue, int options);
         [DllImport(Dll)] internal static extern int cbVOut(int boardNum, int chan, int range, float dataValue, int options);
         [DllImport(Dll)] internal static extern int cbDConfigPort(int boardNum, int portType, int direction);
         [DllImport(Dll)] internal static extern int cbDIn(int boardNum, int portType, ref ushort dataValue);
         [DllImport(Dll)] internal static extern int cbDOut(int boardNum, int portType, ushort dataValue);
         [DllImport(Dll)] internal static extern int cbCIn32(int boardNum, int counterNum, ref uint count);
         [DllImport(Dll)] internal static extern int cbCIn64(int boardNum, int counterNum, ref ulong count);
         [DllImport(Dll)] internal static extern int cbCLoad32(int boardNum, int regNum, uint loadValue);
         [DllImport(Dll)] internal static extern int cbCClear(int boardNum, int counterNum);
         [DllImport(Dll)] internal static extern int cbCConfigScan(int boardNum, int counterNum, int mode, int debounceTime, int debounceMode, int edgeDetection, int tickSize, int mapCounter);
         [DllImport(Dll)] internal static extern int cbC8254Config(int boardNum, int counterNum, int config);
         [DllImport(Dll)] internal static extern int cbC9513Config(int boardNum, int counterNum, int gateControl, int counterEdge, int countSource, int specialGate, int reload, int recycleMode, int bcdMode, int countDirection, int outputControl);
         [DllImport(Dll)] internal static extern int cbC7266Config(int boardNum, int counterNum, int quadrature, int countingMode, int dataEncoding, int indexMode, int invertIndex, int flagPins, int gateEnable);
         [DllImport(Dll)] internal static extern int cbCStatus(int boardNum, int counterNum, ref uint statusBits);
         [DllImport(Dll)] internal static extern int cbSetTrigger(int boardNum, int trigType, int lowThreshold, int highThreshold);
         [DllImport(Dll)] internal static extern int cbCInScan(int boardNum, int firstCtr, int lastCtr, int count, ref int rate, IntPtr memHandle, int options);
      }
   }
}
