namespace RentaZa.DAQami.DataExporters {
    /// <summary>
    /// WindowsSetting has to stay the last member, so any new separator goes above it.
    /// </summary>
    public enum SeparatorType {
        Tab,
        Semicolon,
        Comma,
        WindowsSetting, //! must be last item
    }
}
