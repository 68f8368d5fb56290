/*
 * Wraps a WPF Color so the serializer can save and restore it, storing the alpha, red, green and
 * blue channels as scRGB floats under the keys A, R, G and B. The DeserializationResult
 * constructor reads those same four keys back and rebuilds the color with Color.FromScRgb.
 */
using System.Collections.Generic;
using System.Windows.Media;
using MelvaVik;

namespace RentaZa.DAQami.Helpers
{
    public class SerializableColor : IGalsarenSerializable
    {
        #region Constructors

        public SerializableColor(Color color)
        {
            _color = color;
        }

        /// <summary>
        /// All four channels must be present as floats; they are taken in A, R, G, B order,
        /// matching the argument order of FromScRgb.
        /// </summary>
        public SerializableColor(DeserializationResult properties)
        {
            var a = properties.GetValue<float>(SerializerKeys.A);
            var r = properties.GetValue<float>(SerializerKeys.R);
            var g = properties.GetValue<float>(SerializerKeys.G);
            var b = properties.GetValue<float>(SerializerKeys.B);
            _color = Color.FromScRgb(a, r, g, b);
        }

        #endregion

        #region Fields

        private readonly Color _color;

        #endregion

        #region Public Members

        public Color Color
        {
            get { return _color; }
        }

        /// <summary>
        /// The values are scRGB floats rather than bytes; opaque red, for example, is stored as
        /// A=1, R=1, G=0, B=0.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                {SerializerKeys.A, _color.ScA},
                {SerializerKeys.R, _color.ScR},
                {SerializerKeys.G, _color.ScG},
                {SerializerKeys.B, _color.ScB},
            };
        }

        #endregion

        #region Private Members

        private static class SerializerKeys
        {
            public const string A = "A";
            public const string R = "R";
            public const string G = "G";
            public const string B = "B";
        }

        #endregion
    }
}
