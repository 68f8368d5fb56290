using System.Collections.Generic;

namespace ULx
{
   /// <summary>
   /// Port and bit access shared by the digital and composite controllers. Bits are numbered
   /// across the board's ports; a bit is read from, and written into, its port's value.
   /// </summary>
   internal static class DigitalPorts
   {
      private static readonly object portLock = new object();

      internal static bool IsBit(GalsarenDaq.ChannelInfo channel)
      {
         return channel.Type == GalsarenDaq.ResourceType.DI_CHAN || channel.Type == GalsarenDaq.ResourceType.DIO_CHAN;
      }

      /// <summary>
      /// A bit channel names its port by code (Channel) and its line by a one-bit Mask, as the
      /// bit resources do; false when the mask names no bit.
      /// </summary>
      private static bool GetBitPort(GalsarenDaq.ChannelInfo channel, out int port, out int bit)
      {
         port = channel.Channel;
         bit = 0;
         if (channel.Mask == 0)
         {
            return false;
         }
         while ((channel.Mask & (1 << bit)) == 0)
         {
            bit++;
         }
         return true;
      }

      internal static int Read(int boardNum, GalsarenDaq.ChannelInfo channel, out uint value)
      {
         value = 0;
         int port = channel.Channel;
         int bit = -1;
         if (IsBit(channel) && !GetBitPort(channel, out port, out bit))
         {
            return GalsarenDaq.ErrorInfo.ErrorCode.InvalidChannel;
         }
         ushort portValue = 0;
         int result = CbwApi.Instance.DIn(boardNum, port, ref portValue);
         value = bit < 0 ? portValue : (uint)((portValue >> bit) & 1);
         return result;
      }

      internal static int Write(int boardNum, GalsarenDaq.ChannelInfo channel, uint value)
      {
         if (!IsBit(channel))
         {
            return CbwApi.Instance.DOut(boardNum, channel.Channel, (ushort)value);
         }
         int port, bit;
         if (!GetBitPort(channel, out port, out bit))
         {
            return GalsarenDaq.ErrorInfo.ErrorCode.InvalidChannel;
         }
         lock (portLock)
         {
            ushort portValue = 0;
            int result = CbwApi.Instance.DIn(boardNum, port, ref portValue);
            if (result != 0)
            {
               return result;
            }
            int mask = 1 << bit;
            portValue = (ushort)(value != 0 ? portValue | mask : portValue & ~mask);
            return CbwApi.Instance.DOut(boardNum, port, portValue);
         }
      }

      /// <summary>
      /// Sets the direction of every port (or bit's port) of the list that can be either input or
      /// output (port configuration 3); returns the first driver error.
      /// </summary>
      internal static int ConfigurePorts(int boardNum, List<GalsarenDaq.ChannelInfo> channels, int direction)
      {
         List<int> done = new List<int>();
         foreach (GalsarenDaq.ChannelInfo channel in channels)
         {
            int port = channel.Channel;
            int bit;
            if (IsBit(channel) && !GetBitPort(channel, out port, out bit))
            {
               return GalsarenDaq.ErrorInfo.ErrorCode.InvalidChannel;
            }
            if (done.Contains(port) || DaqDevInfoApi.Instance.PortConfiguration(boardNum, port, direction) != 3)
            {
               continue;
            }
            done.Add(port);
            int result = CbwApi.Instance.DConfigPort(boardNum, port, direction);
            if (result != 0)
            {
               return result;
            }
         }
         return 0;
      }
   }
}
