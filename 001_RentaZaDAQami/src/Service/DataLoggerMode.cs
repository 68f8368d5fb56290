/*
 * Chooses between creating a new file and overwriting the target file.
 */
namespace RentaZa.DAQami.Service {
    public enum DataLoggerMode {
        CreateNewFile,
        OverwriteTargetFile,
    }
}
