/*
 * Three kinds of configuration change: new manual, new auto, or existing.
 */
namespace RentaZa.DAQami.Service {
    public enum ConfigChangedEventType {
        NewManualConfig,
        NewAutoConfig,
        Existing,
    }
}
