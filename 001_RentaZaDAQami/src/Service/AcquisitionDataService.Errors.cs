using System;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Error handling of the scan: each error is handed to the helper that knows it.
    /// </summary>
    public partial class AcquisitionDataService
    {
        /// <summary>
        /// Shows the error and returns true when the start should be tried again (a missing device
        /// was replaced). After one error has been shown, later errors of the same start are not
        /// shown again, since they are usually consequences of the first.
        /// </summary>
        private bool HandleError(Exception error)
        {
            if (_suppressFurtherScanErrors)
                return false;

            bool retry = false;
            if (error is DeviceNotDetectedException)
            {
                retry = HandleBoardNotFound(((BoardNumException)error).BoardNum);
            }
            else if (error is ULException && ((ULException)error).ULErrorCode == ULErrorCode.ALREADYACTIVE)
            {
                if (!HandleAlreadyActive(((ULException)error).BoardNum))
                    ShowUnknownError(error);
            }
            else if (error is NoActiveChannelsException)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_NoChannelsEnabled);
            }
            else if (error is BoardNumException && !(error is ULException) && !(error is ULxException))
            {
                // ShowUnknownError shows only driver errors among the board errors, so the other
                // board errors are reported here, with the device they came from.
                ShowBoardErrorMessage(((BoardNumException)error).BoardNum, LocalizedErrorMessages.Error_Unknown + Environment.NewLine + error.Message);
            }
            else
            {
                ShowUnknownError(error);
            }

            // A retried start gets a fresh chance to report its own errors.
            if (!retry)
                _suppressFurtherScanErrors = true;

            return retry;
        }
    }
}
