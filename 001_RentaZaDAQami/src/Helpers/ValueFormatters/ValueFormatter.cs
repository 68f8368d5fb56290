/*
 * Wraps a typed formatter in a lambda that casts each incoming object to T, then registers that
 * lambda with the base class.
 */
using System;

namespace RentaZa.DAQami.Helpers.ValueFormatters
{
    public class ValueFormatter<T> : ValueFormatterBase
    {
        public ValueFormatter(Func<T, String> formatter)
        {
            SetFormatter(formatter);
        }

        public void SetFormatter(Func<T, String> value)
        {
            base.SetFormatter(obj => value((T)obj));
        }
    }
}
