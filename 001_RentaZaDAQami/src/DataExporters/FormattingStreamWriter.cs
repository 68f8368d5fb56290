/*
 * A StreamWriter whose format provider is chosen at construction and can be swapped later, so
 * numbers written through it follow that provider. Constructors given no provider use the current
 * culture's number format.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace RentaZa.DAQami.DataExporters
{
    public class FormattingStreamWriter : StreamWriter
    {
        private IFormatProvider _formatProvider;

        public FormattingStreamWriter(Stream stream) :
            this(stream, CultureInfo.CurrentCulture.NumberFormat)
        { }

        public FormattingStreamWriter(Stream stream, IFormatProvider formatProvider) :
            base(stream)
        {
            _formatProvider = formatProvider;
        }

        public FormattingStreamWriter(Stream stream, Encoding encoding) :
            this(stream, encoding, CultureInfo.CurrentCulture.NumberFormat)
        { }

        public FormattingStreamWriter(Stream stream, Encoding encoding, IFormatProvider formatProvider) :
            base(stream, encoding)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// Affects only later writes; text already written keeps the old formatting.
        /// </summary>
        public void SetFormatProvider(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// TextWriter formats numeric writes through this property, so overriding it routes them to
        /// the chosen provider.
        /// </summary>
        public override IFormatProvider FormatProvider
        {
            get
            {
                return _formatProvider;
            }
        }
    }
}
