namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Unit factors shared by the rate and period calculations.
    /// </summary>
    public static class MathConstants
    {
        public const double MICROSECONDS_IN_SECOND = 1e6;
    }
}
