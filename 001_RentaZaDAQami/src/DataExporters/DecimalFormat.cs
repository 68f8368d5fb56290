namespace RentaZa.DAQami.DataExporters {
    public enum DecimalFormat {
        /// <summary>
        /// Dot is 0, Comma 1 and WindowsSetting 2, and any new format goes above WindowsSetting.
        /// </summary>
        Dot,
        Comma,
        WindowsSetting, //! must be last item
    }
}
