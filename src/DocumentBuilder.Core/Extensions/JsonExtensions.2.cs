/*
 * Wraps Newtonsoft.Json with one shared, settable DefaultSettings instance that writes enums as
 * strings, keeps the DateTimeKind of dates on round trips, and adds $type metadata where declared
 * and runtime types differ. Every method maps a null input to null or default instead of calling
 * the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DocumentBuilder.Core.Extensions;

public static class JsonExtensions
{
    public static JsonSerializerSettings DefaultSettings { get; set; } = new JsonSerializerSettings().Populate();

    /// <summary>
    /// Changes and returns the same settings object, so it can be chained on a new instance, as
    /// DefaultSettings does.
    /// </summary>
    public static JsonSerializerSettings Populate(this JsonSerializerSettings settings)
    {
        settings.Converters.Add(new StringEnumConverter());
        settings.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;
        settings.TypeNameHandling = TypeNameHandling.Auto;
        return settings;
    }

    public static string ToJson(this object source, JsonSerializerSettings settings = null) => source is null
        ? null
        : JsonConvert.SerializeObject(source, settings ?? DefaultSettings);
        
    /// <summary>
    /// A one-argument call binds to this overload rather than the one with the optional parameter,
    /// and always uses DefaultSettings.
    /// </summary>
    public static string ToJson(this object source) => source is null
        ? null
        : JsonConvert.SerializeObject(source, DefaultSettings);
    
    /// <summary>
    /// With no target type, JSON objects and arrays come back as Newtonsoft token objects rather
    /// than domain types.
    /// </summary>
    public static object FromJson(this string source, JsonSerializerSettings settings = null)
        => source is null
            ? null
            : JsonConvert.DeserializeObject(source, settings ?? DefaultSettings);
    
    public static object FromJson(this string source, Type type, JsonSerializerSettings settings = null)
        => source is null
            ? null
            : JsonConvert.DeserializeObject(source, type, settings ?? DefaultSettings);

    public static T FromJson<T>(this string source, JsonSerializerSettings settings = null)
        => source is null
            ? default
            : JsonConvert.DeserializeObject<T>(source, settings ?? DefaultSettings);
    
    /// <summary>
    /// Uses only the given converter, so the string-enum, date and type-name options from
    /// DefaultSettings do not apply here.
    /// </summary>
    public static T FromJson<T>(this string source, JsonConverter jsonConverter)
        => source is null
            ? default
            : JsonConvert.DeserializeObject<T>(source, jsonConverter);

    /// <summary>
    /// Equality is by serialized text, so property order and formatting matter; two nulls are equal
    /// because both serialize to null.
    /// </summary>
    public static bool JsonEquals<T>(this T original, T other) => Equals(ToJson(original), ToJson(other));
}
