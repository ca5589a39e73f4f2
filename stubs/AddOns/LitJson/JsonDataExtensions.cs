// Stands in for the members of LitJson's JsonData that the code calls and LitJson 0.19.0 lacks.
using System;
using System.Collections;
using System.Globalization;

namespace LitJson
{
    public static class JsonDataExtensions
    {
        extension(JsonData data)
        {
            /// <summary>
            /// True for a null reference, an uninitialized value, or an object or array without
            /// entries.
            /// </summary>
            public bool IsEmpty()
            {
                if (data == null)
                {
                    return true;
                }
                switch (data.GetJsonType())
                {
                    case JsonType.None:
                        return true;
                    case JsonType.Object:
                    case JsonType.Array:
                        return data.Count == 0;
                    default:
                        return false;
                }
            }

            public bool AsBool
            {
                get
                {
                    if (data != null && data.IsBoolean)
                    {
                        return (bool)data;
                    }
                    if (data != null && data.IsString)
                    {
                        return bool.Parse((string)data);
                    }
                    return ToDouble(data) != 0;
                }
            }

            public int AsInt
            {
                get { return checked((int)ToLong(data)); }
            }

            public uint AsUint
            {
                get { return checked((uint)ToLong(data)); }
            }

            public float AsFloat
            {
                get { return (float)ToDouble(data); }
            }

            /// <summary>
            /// The text of a string value; other values in their JSON form; null for a null
            /// reference.
            /// </summary>
            public string AsString
            {
                get
                {
                    if (data == null)
                    {
                        return null;
                    }
                    return data.IsString ? (string)data : data.ToJson();
                }
            }

            /// <summary>
            /// Adds a member to an object, turning an uninitialized value into an object first;
            /// an existing key throws, as Dictionary.Add does.
            /// </summary>
            public void Add(string key, JsonData value)
            {
                ((IDictionary)data).Add(key, value);
            }

            public static JsonData CreateEmptyObj()
            {
                JsonData obj = new JsonData();
                obj.SetJsonType(JsonType.Object);
                return obj;
            }
        }

        private static double ToDouble(JsonData data)
        {
            if (data != null)
            {
                switch (data.GetJsonType())
                {
                    case JsonType.Double:
                        return (double)data;
                    case JsonType.Int:
                        return (int)data;
                    case JsonType.Long:
                        return (long)data;
                    case JsonType.Boolean:
                        return (bool)data ? 1 : 0;
                    case JsonType.String:
                        return double.Parse((string)data, CultureInfo.InvariantCulture);
                }
            }
            throw new InvalidCastException("JsonData is not a number: " + (data == null ? "null" : data.GetJsonType().ToString()));
        }

        private static long ToLong(JsonData data)
        {
            if (data != null)
            {
                switch (data.GetJsonType())
                {
                    case JsonType.Int:
                        return (int)data;
                    case JsonType.Long:
                        return (long)data;
                    case JsonType.String:
                        return long.Parse((string)data, CultureInfo.InvariantCulture);
                }
            }
            return (long)ToDouble(data);
        }
    }
}
