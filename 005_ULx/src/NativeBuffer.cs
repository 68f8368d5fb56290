using System;
using System.Runtime.InteropServices;

namespace ULx
{
   /// <summary>
   /// The native memory a background scan writes into. A new allocation frees the previous one.
   /// </summary>
   public class NativeBuffer : IDisposable
   {
      private IntPtr handle = IntPtr.Zero;
      private int byteCount;

      public IntPtr Handle
      {
         get { return handle; }
      }

      /// <summary>Allocates room for count 32-bit values.</summary>
      public void Allocate32(int count)
      {
         Allocate(count * 4);
      }

      /// <summary>Allocates room for count 16-bit values.</summary>
      public void Allocate16(int count)
      {
         Allocate(count * 2);
      }

      private void Allocate(int bytes)
      {
         Free();
         handle = Marshal.AllocHGlobal(Math.Max(bytes, 4));
         byteCount = bytes;
         // Fresh memory is cleared so that unread positions read as zero.
         Marshal.Copy(new byte[byteCount], 0, handle, byteCount);
      }

      public void Free()
      {
         if (handle != IntPtr.Zero)
         {
            Marshal.FreeHGlobal(handle);
            handle = IntPtr.Zero;
            byteCount = 0;
         }
      }

      public void Dispose()
      {
         Free();
         GC.SuppressFinalize(this);
      }

      ~NativeBuffer()
      {
         Free();
      }
   }
}
