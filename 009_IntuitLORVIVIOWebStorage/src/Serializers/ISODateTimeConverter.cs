/*
 * Json.NET converter that writes DateTime values as local time with a colon-free UTC offset. On
 * reading, it hands back the value the serializer already had.
 */
using System;
using System.Globalization;
using ZenvoVel.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class ISODateTimeConverter : DateTimeConverterBase
    {
        /// <summary>
        /// Static, so each new converter replaces the logger that every instance writes to.
        /// </summary>
        private static Logger _logger;

        public ISODateTimeConverter(Logger logger)
        {
            _logger = logger;
        }

        #region Overrides of DateTimeConverterBase

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value must be a DateTime, and the cast sits outside the try.
            writer.WriteValue(GetISO08601Format((DateTime) value));
        }

        private string GetISO08601Format(DateTime dt)
        {
            string offset = string.Empty;
            dt = dt.ToLocalTime();

            try
            {
                offset = dt.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                // The offset comes last, so this removes its colon: +05:30 becomes +0530. If
                // anything fails, the empty string is logged and returned.
                offset = offset.Remove(offset.LastIndexOf(':'), 1);
            }
            catch (Exception e)
            {
                _logger.Error("ISODateTimeConverter.cs --> MobileSync Error: occured while converting datetime " +
                              e.Message);
            }

            return offset;
        }

        #endregion
    }
}
