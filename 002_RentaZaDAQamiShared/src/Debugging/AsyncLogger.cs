/*
 * Hands every Write and WriteLine call to a BackgroundQueue as a delegate that makes the matching
 * StreamWriter call, so the calling thread only queues work and the file write happens when the
 * queue runs the delegate. All overloads share the one writer and the one queue created in the
 * constructor. The lambdas capture arguments rather than copying them. Formatting happens when the
 * delegate runs, and passed arrays (char buffers, params arrays) are read at that time, so a
 * caller that reuses or changes them after the call can change what is written.
 */
using System.IO;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Shared.Debugging
{
    /// <summary>
    /// Represents a debugging logger that allows writing out strings to a file
    /// in a serialized and non-blocking manner.
    /// </summary>
    public class AsyncLogger
    {
        private StreamWriter _logger;
        /// <summary>
        /// Every method's delegate goes to this one queue, and the writer is used only inside
        /// queued delegates, never directly by a caller.
        /// </summary>
        private BackgroundQueue _writerQueue;

        public AsyncLogger(string path)
        {
            // The StreamWriter(string) constructor creates the file or overwrites an existing one.
            // AutoFlush pushes each write through to the file as soon as the queued call finishes,
            // so output does not sit in the writer's buffer.
            _logger = new StreamWriter(path) {AutoFlush = true};
            _writerQueue = new BackgroundQueue();
        }


        public void Write(char[] buffer)
        {
            _writerQueue.QueueTask(() => _logger.Write(buffer));
        }

        public void Write(string value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(bool value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(char value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(decimal value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(double value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(float value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(int value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(long value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(object value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(uint value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(ulong value)
        {
            _writerQueue.QueueTask(() => _logger.Write(value));
        }

        public void Write(string format, object arg0)
        {
            _writerQueue.QueueTask(() => _logger.Write(format, arg0));
        }

        /// <summary>
        /// The params array is captured as a single reference and passed on to the writer's params
        /// overload. So Write("{0} {1}", a, b) becomes _logger.Write("{0} {1}", new object[] { a, b
        /// }) when the delegate runs.
        /// </summary>
        public void Write(string format, params object[] arg)
        {
            _writerQueue.QueueTask(() => _logger.Write(format, arg));
        }

        /// <summary>
        /// This method does no bounds check on index and count of its own. The StreamWriter applies
        /// its checks when the queued delegate runs.
        /// </summary>
        public void Write(char[] buffer, int index, int count)
        {
            _writerQueue.QueueTask(() => _logger.Write(buffer, index, count));
        }

        public void Write(string format, object arg0, object arg1)
        {
            _writerQueue.QueueTask(() => _logger.Write(format, arg0, arg1));
        }

        public void Write(string format, object arg0, object arg1, object arg2)
        {
            _writerQueue.QueueTask(() => _logger.Write(format, arg0, arg1, arg2));
        }


        public void WriteLine(char[] buffer)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(buffer));
        }

        public void WriteLine(string value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(bool value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(char value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(decimal value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(double value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(float value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(int value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(long value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(object value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(uint value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(ulong value)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(value));
        }

        public void WriteLine(string format, object arg0)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(format, arg0));
        }

        /// <summary>
        /// The same capture rule holds as for the params Write overload: the array is read, and
        /// ToString is called on its objects, only when the delegate executes.
        /// </summary>
        public void WriteLine(string format, params object[] arg)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(format, arg));
        }

        public void WriteLine(char[] buffer, int index, int count)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(buffer, index, count));
        }

        public void WriteLine(string format, object arg0, object arg1)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(format, arg0, arg1));
        }

        public void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            _writerQueue.QueueTask(() => _logger.WriteLine(format, arg0, arg1, arg2));
        }
    }
}
