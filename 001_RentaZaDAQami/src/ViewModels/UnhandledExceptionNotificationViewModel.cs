/*
 * Builds one display string for an unhandled exception: the outer message, then each inner
 * exception's message on its own line, outermost first, then only the outer exception's stack
 * trace.
 */
using System;
using System.Text;

namespace RentaZa.DAQami.ViewModels
{
    public class UnhandledExceptionNotificationViewModel : ViewModel
    {
        private string _exceptionMessage;

        public UnhandledExceptionNotificationViewModel(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ex.Message);
            // Follows InnerException until null. For example, A wrapping B wrapping C gives lines
            // A, B, C, then A's stack trace.
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.AppendLine();
                sb.Append(inner.Message);
            }
            sb.AppendLine();
            sb.Append(ex.StackTrace);
            this.ExceptionMessage = sb.ToString();
        }

        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
            set
            {
                if (_exceptionMessage != value)
                {
                    _exceptionMessage = value;
                    OnPropertyChanged(() => ExceptionMessage);
                }
            }
        }
    }
}
