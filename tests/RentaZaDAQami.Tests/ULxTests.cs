/*
 * Drives the ULx controllers against the simulated driver in the order the tests follow: build a
 * controller for a board, add channel infos made by Channel, call ProcessChannels, call
 * ResolveDIOMethod for digital ports, then do single I/O or a Start/Stop scan. Results are checked
 * against the simulated board's known signals, such as a 10 Hz sine on AI5 and 1000 edges a second
 * on counter 0. Failures show up in ErrorCode and Status, and not as exceptions, so the reject
 * tests check those after AddChannel. Analog output is read back through analog input channel 0.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ULx;
using Xunit;

namespace RentaZaDAQami.Tests
{
   /// <summary>
   /// ULx controllers driven as the HAL drives them, against the simulated driver (board 0: the
   /// demo board, pid 45; board 1: the composite board). One class, so the tests run one at a
   /// time on the shared simulated boards.
   /// </summary>
   public class ULxTests
   {
      private const int DemoBoard = 0;
      private const int CompositeBoard = 1;

      /// <summary>
      /// Builds a valid channel with scale 1 and requested limits of -10 to 10. By default it is on
      /// the demo board.
      /// </summary>
      private static GalsarenDaq.ChannelInfo Channel(string name, int channel, GalsarenDaq.ResourceType type, int board = DemoBoard)
      {
         var info = new GalsarenDaq.ChannelInfo
         {
            Name = name,
            Channel = channel,
            DeviceID = board,
            GroupNumber = 0,
            Mask = 0,
            Scale = 1,
            Valid = true,
            Type = type
         };
         info.ExtendedAioInfo.RequestedLowerLimit = -10f;
         info.ExtendedAioInfo.RequestedUpperLimit = 10f;
         return info;
      }

      /// <summary>
      /// Reads one sample from one AI channel of the demo board. The output test uses it to see
      /// what AO channel 0 wrote.
      /// </summary>
      private static float ReadAi(int channel)
      {
         var ai = new AiDaqController(DemoBoard);
         ai.AddChannel(Channel("Ai" + channel, channel, GalsarenDaq.ResourceType.TeAnalog));
         ai.ProcessChannels();
         var values = new float[1];
         bool timedOut;
         // The timedOut flag is not checked. Success is judged by ErrorCode alone.
         ai.SingleIO(values, 5000, out timedOut);
         Assert.Equal(0, ai.ErrorCode);
         return values[0];
      }

      [Fact]
      public void AiBackgroundScan_DeliversTheSineOnChannel5_AtTheRateAsked()
      {
         var ai = new AiDaqController(DemoBoard);
         ai.AddChannel(Channel("Ai5", 5, GalsarenDaq.ResourceType.TeAnalog));
         ai.ProcessChannels();
         Assert.True(ai.PacerSupport);

         float rate = 1000f;
         // The rate is passed by ref so the controller can report the rate it actually set. The
         // test expects 1000 unchanged.
         ai.Start(ref rate, 0);
         Assert.Equal(0, ai.ErrorCode);
         Assert.Equal(1000f, rate);
         var watch = Stopwatch.StartNew();
         try
         {
            Thread.Sleep(600);
            ai.UpdateStatus();
            double seconds = watch.Elapsed.TotalSeconds;
            Assert.Equal(GalsarenDaq.Status.Running, ai.Status);
            // Scans arrive at the asked rate (generous bounds for a loaded machine).
            Assert.InRange(ai.ScanCount, (int)(0.6 * 1000 * 0.7), (int)(seconds * 1000 * 1.2) + 50);

            // One channel row of 500 scans.
            var block = new double[1, 500];
            bool overrun = false;
            ai.GetNextScanBlock(block, 500, ref overrun);
            Assert.False(overrun);
            for (int n = 0; n < 500; n++)
            {
               // A 5-amplitude, 10 Hz sine sampled at 1000 S/s, starting at phase zero. For
               // example, n = 25 is a quarter period, so the expected value is 5.0.
               double expected = 5.0 * Math.Sin(2 * Math.PI * 10 * n / 1000.0);
               Assert.InRange(block[0, n], expected - 0.01, expected + 0.01);
            }
         }
         finally
         {
            // Stopped in finally, so a failed assert does not leave the shared simulated board
            // scanning.
            ai.Stop();
         }
         Assert.Equal(GalsarenDaq.Status.Idle, ai.Status);
      }

      [Fact]
      public void DigitalInput_ReadsBackWhatDigitalOutputWrote()
      {
         var dout = new DoDaqController(DemoBoard);
         dout.AddChannel(Channel("Port10", 10, GalsarenDaq.ResourceType.Dout));
         dout.ProcessChannels();
         dout.ResolveDIOMethod();
         bool timedOut;
         // The pattern written to port 10 is expected back unchanged from a DI read of the same
         // port.
         dout.SingleIO(new uint[] { 0xA5 }, 5000, out timedOut);
         Assert.Equal(0, dout.ErrorCode);

         var din = new DiDaqController(DemoBoard);
         // This input is set to no pacing and no trigger before its channel is added. The counter
         // tests use Normal and NoneAsync.
         din.SoftwarePacingMode = SoftwarePacingMode.None;
         din.TriggerMode = TriggerMode.None;
         din.AddChannel(Channel("Port10", 10, GalsarenDaq.ResourceType.DI_PORT));
         din.ProcessChannels();
         din.ResolveDIOMethod();
         var values = new uint[1];
         din.SingleIO(values, 5000, out timedOut);
         Assert.Equal(0, din.ErrorCode);
         Assert.Equal(0xA5u, values[0]);
      }

      [Fact]
      public void EventCounter_Counts()
      {
         var ci = new CiDaqController(DemoBoard);
         ci.SoftwarePacingMode = SoftwarePacingMode.Normal;
         ci.TriggerMode = TriggerMode.NoneAsync;
         ci.AddChannel(Channel("Ci0", 0, GalsarenDaq.ResourceType.CounterInput));
         Assert.Equal(0, ci.ErrorCode);
         ci.ProcessChannels();

         var first = new double[1];
         var second = new double[1];
         bool timedOut;
         // Two reads 300 ms apart should differ by about 300 counts. The range of 150 to 700
         // allows for sleep jitter.
         ci.SingleIO(first, 5000, out timedOut);
         Thread.Sleep(300);
         ci.SingleIO(second, 5000, out timedOut);
         Assert.Equal(0, ci.ErrorCode);
         // Counter 0 of the simulated board counts 1000 edges a second.
         Assert.InRange(second[0] - first[0], 150, 700);
      }

      [Fact]
      public void PeriodCounter_ReadsThePeriodInTheChannelsUnits()
      {
         var ci = new CiDaqController(DemoBoard);
         ci.SoftwarePacingMode = SoftwarePacingMode.Normal;
         ci.TriggerMode = TriggerMode.NoneAsync;
         ci.AddChannel(Channel("Ci0", 0, GalsarenDaq.ResourceType.CounterInput));
         var info = ci.ChannelInfoList[0].ExtendedCiInfo;
         // The measurement settings are changed on the added channel before ProcessChannels.
         info.MeasurementType = CounterMeasurement.Period;
         info.PeriodUnits = PeriodUnits.MilliSeconds;
         info.MeasurementTime = 0.2;
         ci.ProcessChannels();

         var values = new double[1];
         bool timedOut;
         ci.SingleIO(values, 5000, out timedOut);
         Assert.Equal(0, ci.ErrorCode);
         // 1000 edges a second on counter 0 is a period of 1 ms.
         Assert.InRange(values[0], 0.8, 1.25);
      }

      [Fact]
      public void AnalogOutput_SingleWriteAndSoftwarePacedRun()
      {
         var ao = new AoDaqController(DemoBoard);
         ao.AddChannel(Channel("Ao0", 0, GalsarenDaq.ResourceType.AnalogOutput));
         ao.ProcessChannels();
         bool timedOut;
         ao.SingleIO(new float[] { 2.5f }, 5000, out timedOut);
         Assert.Equal(0, ao.ErrorCode);
         Assert.InRange(ReadAi(0), 2.49f, 2.51f);

         // A software-paced run: blocks of 50 scans at 500 scans/s, as the output scan feeds it.
         ao.SetTimingSampleCount(50, SampleMode.Continuous);
         ao.ResetSwPacedOutputBuffers();
         var block = new double[1, 50];
         for (int j = 0; j < 50; j++)
         {
            block[0, j] = 3.0;
         }
         bool underRun;
         long written;
         ao.SetNextScanData(block, 1000, out timedOut, out underRun, out written);
         Assert.False(timedOut);
         // Every scan of the block was accepted.
         Assert.Equal(50, written);
         float rate = 500f;
         ao.Start(ref rate, 0);
         try
         {
            ao.SetNextScanData(block, 1000, out timedOut, out underRun, out written);
            Thread.Sleep(400);
            ao.UpdateStatus();
            Assert.Equal(0, ao.ErrorCode);
            Assert.Equal(GalsarenDaq.Status.Running, ao.Status);
            // 400 ms at 500 scans/s gives about 200 scans. The range of 100 to 300 allows for
            // timing slack.
            Assert.InRange(ao.ScanCount, 100, 300);
         }
         finally
         {
            ao.Stop();
         }
         // After Stop, AO0 still holds the last value written, 3.0.
         Assert.InRange(ReadAi(0), 2.99f, 3.01f);
      }

      [Fact]
      public void CounterController_RejectsAChannelNameWithoutCi()
      {
         var ci = new CiDaqController(DemoBoard);
         // A counter-type channel whose name lacks "Ci" is refused. The controller goes to Error
         // and keeps no channel.
         ci.AddChannel(Channel("Counter0", 0, GalsarenDaq.ResourceType.CounterInput));
         Assert.Equal(GalsarenDaq.Status.Error, ci.Status);
         Assert.Equal(GalsarenDaq.ErrorInfo.ErrorCode.InvalidChannel, ci.ErrorCode);
         Assert.Empty(ci.ChannelInfoList);
      }

      [Fact]
      public void CounterController_RejectsAChannelOfTheWrongType()
      {
         var ci = new CiDaqController(DemoBoard);
         // An AD_CHAN channel on a counter controller is refused for its type. The name is not
         // what is checked.
         ci.AddChannel(Channel("Ai0", 0, GalsarenDaq.ResourceType.AD_CHAN));
         Assert.Equal(GalsarenDaq.ErrorInfo.ErrorCode.BadConfigurationInfo, ci.ErrorCode);
         Assert.Empty(ci.ChannelInfoList);
      }

      [Fact]
      public void AnalogController_RejectsAChannelOfTheWrongType()
      {
         var ai = new AiDaqController(DemoBoard);
         ai.AddChannel(Channel("Port10", 10, GalsarenDaq.ResourceType.DI_PORT));
         Assert.Equal(GalsarenDaq.ErrorInfo.ErrorCode.BadConfigurationInfo, ai.ErrorCode);
         Assert.Equal(GalsarenDaq.Status.Error, ai.Status);
      }

      [Fact]
      public void CompositeTrigger_IsRejectedOnABoardWithoutCompositeTriggering()
      {
         var ai = new AiDaqController(DemoBoard);
         int errors = 0;
         ai.ErrorOccured += (s, e) => errors++;
         // The demo board has no composite triggering. The assignment reverts to None, raises
         // ErrorOccured once and sets the error code.
         ai.CompositeTrigger.Start.Type = CompositeStartTriggerType.AnalogSW;
         Assert.Equal(CompositeStartTriggerType.None, ai.CompositeTrigger.Start.Type);
         Assert.Equal(1, errors);
         Assert.Equal(GalsarenDaq.ErrorInfo.ErrorCode.CompositeTriggerNotSupportedByDevice, ai.ErrorCode);
      }

      [Fact]
      public void CompositeTrigger_ChecksChannelAndLevelAgainstTheChannelList()
      {
         Assert.True(GalsarenDaq.IsCompositeInputDevice(CompositeBoard));
         var compi = new CompiDaqController(CompositeBoard);
         compi.AddChannel(Channel("Ai1", 1, GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI, CompositeBoard));
         Assert.Equal(0, compi.ErrorCode);
         int errors = 0;
         compi.ErrorOccured += (s, e) => errors++;
         CompositeTriggerStart start = compi.CompositeTrigger.Start;

         start.Type = CompositeStartTriggerType.AnalogSW;
         Assert.Equal(CompositeStartTriggerType.AnalogSW, start.Type);

         // The channel number is parsed from the string. "Dev1/Ai3" is not in the channel list, so
         // the channel stays 1 and one error is raised.
         start.TriggerChannelStr = "Dev1/Ai1";
         Assert.Equal(1, start.TriggerChannel);
         start.TriggerChannelStr = "Dev1/Ai3";
         Assert.Equal(1, start.TriggerChannel);
         Assert.Equal(1, errors);

         // 12.0 is above the upper limit of 10 the channel was built with. It is refused, the
         // level reads 0.0 and a second error is raised. The value 2.5 is then kept.
         start.Level = 12.0;
         Assert.Equal(0.0, start.Level);
         Assert.Equal(2, errors);
         start.Level = 2.5;
         Assert.Equal(2.5, start.Level);
      }
   }
}
