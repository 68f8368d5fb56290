/*
 * Wraps driver calls reached through CbwApi.Instance so that each runs while holding one static
 * lock, and returns the driver's result code unchanged. Because the lock is static, all instances
 * share it, so calls from any controller on any thread run one at a time. Counter reads convert
 * the driver's unsigned values to signed ones after the lock is released.
 */
using System;

namespace ULx
{
   /// <summary>
   /// Serialises the driver calls of all controllers through one lock, for drivers that must not be
   /// entered from two threads at once.
   /// </summary>
   public class UlSynchronizer
   {
      /// <summary>
      /// Static, so separate UlSynchronizer instances still exclude one another; a lock per
      /// instance would let two controllers enter the driver together.
      /// </summary>
      private static readonly object driverLock = new object();

      public int CIn(int boardNum, int counterNum, ref int count)
      {
         // The driver fills an unsigned 32-bit local under the lock, and the conversion happens
         // afterwards, so the lock covers only the call.
         uint value = 0;
         int result;
         lock (driverLock)
         {
            result = CbwApi.Instance.CIn32(boardNum, counterNum, ref value);
         }
         // unchecked keeps the bits: a count of 4294967295 becomes -1 rather than throwing, even
         // in a checked build.
         count = unchecked((int)value);
         return result;
      }

      public int CIn64(int boardNum, int counterNum, ref long count)
      {
         ulong value = 0;
         int result;
         lock (driverLock)
         {
            result = CbwApi.Instance.CIn64(boardNum, counterNum, ref value);
         }
         // Counts above long.MaxValue come out negative by the same bit reinterpretation.
         count = unchecked((long)value);
         return result;
      }

      public int CLoad(int boardNum, int regNum, uint loadValue)
      {
         lock (driverLock)
         {
            // Returning inside the lock still releases it once the driver call returns, since lock
            // expands to try/finally.
            return CbwApi.Instance.CLoad32(boardNum, regNum, loadValue);
         }
      }

      public int CClear(int boardNum, int counterNum)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.CClear(boardNum, counterNum);
         }
      }

      public int CConfigScan(int boardNum, int counterNum, int mode, int debounceTime, int debounceMode, int edgeDetection, int tickSize, int mapCounter)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.CConfigScan(boardNum, counterNum, mode, debounceTime, debounceMode, edgeDetection, tickSize, mapCounter);
         }
      }

      public int GetStatus(int boardNum, ref GalsarenDaq.Status status, ref int curCount, ref int curIndex, GalsarenDaq.FunctionType functionType)
      {
         lock (driverLock)
         {
            // functionType is passed to the driver as its integer value.
            return CbwApi.Instance.GetIOStatus(boardNum, ref status, ref curCount, ref curIndex, (int)functionType);
         }
      }

      public int StopBackground(int boardNum, GalsarenDaq.FunctionType functionType)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.StopIOBackground(boardNum, (int)functionType);
         }
      }

      public int CiScan(int boardNum, int firstCounter, int lastCounter, int count, ref int rate, IntPtr memHandle, int options)
      {
         lock (driverLock)
         {
            // rate is passed by ref, so after the call it holds whatever the driver left there;
            // memHandle is memory the caller allocates and keeps alive, such as a NativeBuffer's
            // Handle.
            return CbwApi.Instance.CInScan(boardNum, firstCounter, lastCounter, count, ref rate, memHandle, options);
         }
      }

      public int Config7266(int boardNum, int counterNum, int quadrature, int countingMode, int dataEncoding, int indexMode, int invertIndex, int flagPins, int gateEnable)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.C7266Config(boardNum, counterNum, quadrature, countingMode, dataEncoding, indexMode, invertIndex, flagPins, gateEnable);
         }
      }

      /// <summary>Configures an 8254 counter for counting (mode 0, high on terminal count).</summary>
      public int Config8254(int boardNum, int counterNum)
      {
         lock (driverLock)
         {
            // The third argument is fixed at 0, so callers cannot pick another configuration
            // through this method.
            return CbwApi.Instance.C8254Config(boardNum, counterNum, 0);
         }
      }

      public int Config9513(int boardNum, int counterNum, int gateControl, int counterEdge, int countSource, int specialGate, int reload, int recycleMode, int bcdMode, int countDirection, int outputControl)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.C9513Config(boardNum, counterNum, gateControl, counterEdge, countSource, specialGate, reload, recycleMode, bcdMode, countDirection, outputControl);
         }
      }

      public int CStatus(int boardNum, int counterNum, ref uint statusBits)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.CStatus(boardNum, counterNum, ref statusBits);
         }
      }

      public int SetTrigger(int boardNum, int trigType, int lowThreshold, int highThreshold)
      {
         lock (driverLock)
         {
            return CbwApi.Instance.SetTrigger(boardNum, trigType, lowThreshold, highThreshold);
         }
      }
   }
}
