/*
 * Maps JsonData to typed values and back through reflection: load recurses into arrays element by
 * element, builds BaseData types from their [AutoConvert] properties under each property's key,
 * and converts plain values with Convert.ChangeType; toJson walks the same properties the other
 * way. autoLoad chooses the properties that are read, autoConvert the ones that are written, and
 * ignoreNull applies in both directions.
 */
using System;
using System.Globalization;
using LitJson;
using Core.Internal;

namespace Core.Data.Loaders
{
    /// <summary>
    /// Loads BaseData, arrays of it and plain values from JsonData through the [AutoConvert]
    /// properties, and writes them back with toJson.
    /// </summary>
    public static class DataLoader
    {
        public static T load<T>(JsonData json)
        {
            return (T)load(typeof(T), json);
        }

        static object load(Type type, JsonData json)
        {
            if (json == null)
            {
                // A null or missing value gives 0 or false for value types and null otherwise, so
                // a missing key resets its property unless preventCover is set.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), json.Count);
                for (int i = 0; i < json.Count; ++i)
                {
                    // Each element is loaded as the element type, so a null element becomes that
                    // type's default.
                    array.SetValue(load(type.GetElementType(), json[i]), i);
                }
                return array;
            }
            if (typeof(BaseData).IsAssignableFrom(type))
            {
                var data = Activator.CreateInstance(type);
                foreach (var p in AutoConvertProperty.of(type))
                {
                    // preventCover keeps the current value when the key is missing; ignoreNull
                    // keeps it when the value is null.
                    bool missing = !json.ContainsKey(p.key);
                    if (!p.attr.autoLoad || (missing && p.attr.preventCover) || (!missing && json[p.key] == null && p.attr.ignoreNull))
                    {
                        continue;
                    }
                    p.info.SetValue(data, load(p.info.PropertyType, missing ? null : json[p.key]));
                }
                return data;
            }
            // A plain value is read by its JSON type (string, int, long or double, else bool) and
            // then converted: JSON 3 loaded into a float property becomes 3f.
            object value = json.IsString ? (string)json : json.IsInt ? (int)json : json.IsLong ? (long)json : json.IsDouble ? (double)json : (object)(bool)json;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static JsonData toJson(this BaseData data)
        {
            return toJsonValue(data);
        }

        static JsonData toJsonValue(object value)
        {
            var json = new JsonData();
            if (value is Array array)
            {
                // The type is set first so that an array with no items still becomes a JSON array.
                json.SetJsonType(JsonType.Array);
                foreach (var item in array)
                {
                    json.Add(toJsonValue(item));
                }
                return json;
            }
            if (!(value is BaseData))
            {
                // Null becomes null, which a parent object stores as a JSON null.
                return value == null ? null : new JsonData(value);
            }
            json.SetJsonType(JsonType.Object);
            foreach (var p in AutoConvertProperty.of(value.GetType()))
            {
                var v = p.info.GetValue(value);
                // With ignoreNull, a null property is left out of the object; without it, the key
                // is written with null.
                if (p.attr.autoConvert && (v != null || !p.attr.ignoreNull))
                {
                    json[p.key] = toJsonValue(v);
                }
            }
            return json;
        }
    }
}
