using System;
using System.Threading;

namespace ULx
{
   /// <summary>
   /// A named system mutex that keeps two controllers (or two programs) from running the same
   /// subsystem of one device at once. A one-slot named semaphore is used, so Start and Stop may run
   /// on different threads.
   /// </summary>
   public class TaskMutex
   {
      private readonly Semaphore mutex;
      private bool owned;

      public TaskMutex(string name)
      {
         Name = name;
         mutex = new Semaphore(1, 1, name);
      }

      public string Name { get; private set; }

      /// <summary>True when the mutex is now held by this instance.</summary>
      internal bool Acquire()
      {
         if (owned)
         {
            return true;
         }
         owned = mutex.WaitOne(0);
         return owned;
      }

      internal void Release()
      {
         if (owned)
         {
            owned = false;
            mutex.Release();
         }
      }
   }
}
