/*
 * The first four values are 0–3; GettingStarted is 1000 and Unknown 1001.
 */
namespace RentaZa.DAQami.Service.Preferences {
    public enum PreferenceCategory {
        General,
        Display,
        AutoExport,
        ManualExport,
        GettingStarted = 1000 * 1,
        Unknown = 1000 * 1 + 1
    }
}
