/*
 * Shows an error in the application's own message box, with an OK button and an error icon,
 * optionally followed by a suggested solution.
 */
using System;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.LocalizedResources;
using System.Threading;
using System.Windows;

namespace RentaZa.DAQami.Helpers
{

    public class ErrorDialog
    {
        public static void Show(String message)
        {
            Show(message, null);
        }


        public static void Show(String message, String solution)
        {
            // A thread's Name can be set only once, so it is assigned only when the thread has
            // none yet.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Exception Source Thread";
            }

            string msg;
            if (string.IsNullOrEmpty(solution))
            {
                msg = message;
            }
            else
            {
                // A blank line separates the message from the solution.
                msg = message + System.Environment.NewLine + System.Environment.NewLine + solution;
            }
            DAQamiMessageBox.Show(msg, LocalizedErrorMessages.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

}
