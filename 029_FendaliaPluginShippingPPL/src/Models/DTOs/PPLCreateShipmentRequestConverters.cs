// The converters that PPLCreateShipmentRequest names: length and value bounds of the request
// fields, and the enum names of the label format and the return channel.
namespace Fendalia.Plugin.Shipping.PPL.Models.DTOs
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Lets through a string whose length lies within the bounds, both ways.
    /// </summary>
    internal abstract class MinMaxLengthCheckConverter : JsonConverter
    {
        /// <summary>
        /// Inclusive bounds; every subclass shown passes 0 as the minimum, so an empty string is
        /// always accepted.
        /// </summary>
        private readonly int _min;
        private readonly int _max;

        protected MinMaxLengthCheckConverter(int min, int max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>
        /// Only string targets are claimed, so the casts to string in ReadJson and WriteJson hold.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(string);

        public override object ReadJson(JsonReader reader, Type t, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null passes with no length check. Example with bounds 0 to 10: "1234567890"
            // (10 characters) passes, "12345678901" (11) throws a plain Exception that propagates
            // out of the serializer call.
            var value = serializer.Deserialize<string>(reader);
            if (value == null || (value.Length >= _min && value.Length <= _max))
                return value;
            throw new Exception("Cannot unmarshal type string");
        }

        public override void WriteJson(JsonWriter writer, object? untypedValue, JsonSerializer serializer)
        {
            // Writing applies the same bounds, so an over-long value makes serialization fail; it
            // is never trimmed.
            var value = (string?)untypedValue;
            if (value == null || (value.Length >= _min && value.Length <= _max))
            {
                serializer.Serialize(writer, value);
                return;
            }
            throw new Exception("Cannot marshal type string");
        }
    }

    // Short codes: countries, currencies, product types, service and number codes.
    internal class TentacledMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 50);
    // Names, contacts, e-mails and cities.
    internal class FluffyMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 50);
    /// <summary>
    /// Same 0 to 50 bound as the two converters above.
    /// </summary>
    internal class CunningMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 50);
    internal class PurpleMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 100);
    /// <summary>
    /// Tightest text bound here: 30 characters pass, 31 throw.
    /// </summary>
    internal class StickyMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 30);
    internal class IndigoMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 60);
    /// <summary>
    /// Ten-character bound, the same as the two symbol converters below.
    /// </summary>
    internal class IndecentMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 10);
    internal class FriskyMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 40);
    internal class MagentaMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 50);
    // Variable and specific symbols of a payment: at most ten digits.
    internal class HilariousMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 10);
    internal class AmbitiousMinMaxLengthCheckConverter() : MinMaxLengthCheckConverter(0, 10);

    /// <summary>
    /// Lets through a decimal amount or weight that is not negative.
    /// </summary>
    internal class MinMaxValueCheckConverter : JsonConverter
    {
        /// <summary>
        /// Claims both decimal and decimal?, which is why both methods handle null.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(decimal) || t == typeof(decimal?);

        public override object ReadJson(JsonReader reader, Type t, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null is returned as null before any decimal read, so nullable properties may
            // stay empty.
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<decimal>(reader);
            // Zero is allowed and there is no upper bound: 0 and 12.5 pass, -0.01 throws.
            if (value >= 0)
                return value;
            throw new Exception("Cannot unmarshal type decimal");
        }

        public override void WriteJson(JsonWriter writer, object? untypedValue, JsonSerializer serializer)
        {
            // Null is written as JSON null, with no sign check.
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            var value = (decimal)untypedValue;
            if (value >= 0)
            {
                serializer.Serialize(writer, value);
                return;
            }
            throw new Exception("Cannot marshal type decimal");
        }
    }

    /// <summary>
    /// The enum member names are the API's values.
    /// </summary>
    internal class EnumNameConverter<T> : JsonConverter where T : struct, Enum
    {
        /// <summary>
        /// Also claims the nullable form of T, which the null branches serve.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(T) || t == typeof(T?);

        public override object ReadJson(JsonReader reader, Type t, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<string>(reader);
            // TryParse without ignoreCase is case-sensitive and also accepts numeric text;
            // IsDefined then rejects values that are not declared, so "99" parses but throws
            // unless some member has the value 99.
            if (Enum.TryParse<T>(value, out var result) && Enum.IsDefined(result))
                return result;
            throw new Exception("Cannot unmarshal type " + typeof(T).Name);
        }

        public override void WriteJson(JsonWriter writer, object? untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            // For a declared member, ToString yields its name, which is the value the API expects.
            serializer.Serialize(writer, ((T)untypedValue).ToString());
        }
    }

    internal class EpsApiMyApi2WebConstantsConstLabelFormatConverter : EnumNameConverter<EpsApiMyApi2WebConstantsConstLabelFormat>
    {
        /// <summary>
        /// One shared instance that can be used wherever a converter instance, not a type, is
        /// wanted.
        /// </summary>
        public static readonly EpsApiMyApi2WebConstantsConstLabelFormatConverter Singleton = new EpsApiMyApi2WebConstantsConstLabelFormatConverter();
    }

    internal class EpsApiMyApi2BusinessEnumsConstReturnChannelConverter : EnumNameConverter<EpsApiMyApi2BusinessEnumsConstReturnChannel>
    {
        public static readonly EpsApiMyApi2BusinessEnumsConstReturnChannelConverter Singleton = new EpsApiMyApi2BusinessEnumsConstReturnChannelConverter();
    }
}
