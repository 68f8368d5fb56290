using System.Globalization;

namespace RentaZa.DAQami.Shared
{
    public static class SharedConstants
    {
        public static class CompanyInfo
        {
            public const string SHORT_COMPANY_NAME = "Contoso Instruments";
            public static readonly string PURCHASE_URL;

            /// <summary>
            /// Runs once, on first use of CompanyInfo, so the link follows the UI culture at that
            /// moment and later culture changes do not update it. Any culture name starting with
            /// "de" gets the first link.
            /// </summary>
            static CompanyInfo()
            {
                //When site is in localized format, make buy url dependent upon selected culture:
                PURCHASE_URL = (CultureInfo.CurrentUICulture.Name.StartsWith("de"))
                    ? "http://www.contoso.example/daqami.htm"
                    : "http://www.contoso.example/en/daqami.htm";
            }
        } //end class definition

    } //end class definition
}
