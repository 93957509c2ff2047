/*
 * Binds properties marked with QueryStringParameterAttribute to the current URL's query string, in
 * both directions. SetParametersFromQueryString parses the query into a case-insensitive
 * dictionary, finds each marked property's key (the attribute's name or the property name), and
 * converts the first value into the property's type. UpdateQueryString starts from that same
 * parsed dictionary and overwrites or removes only the marked properties' keys, so other
 * parameters stay in the URL. It then rebuilds the URL from scheme, host, port and path and
 * navigates to it.
 */
using System.Globalization;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Primitives;

namespace DocumentBuilder.UI.Components.BlazorQueryStringHandling;

[AttributeUsage(
    AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = true // https://stackoverflow.com/a/9416213
)]
public sealed class QueryStringParameterAttribute : Attribute
{
    public QueryStringParameterAttribute()
    { }

    public QueryStringParameterAttribute(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Null when the parameterless constructor is used; GetQueryStringParameterName then falls back
    /// to the property's own name.
    /// </summary>
    public string? Name { get; }
}

public static class QueryStringParameterExtensions
{
    public static void SetParametersFromQueryString<T>(
        this T component,
        NavigationManager navigationManager
    )
        where T : ComponentBase
    {
        if (!Uri.TryCreate(navigationManager.Uri, UriKind.RelativeOrAbsolute, out Uri? uri))
        {
            throw new InvalidOperationException(
                "The current url is not a valid URI. Url: " + navigationManager.Uri
            );
        }

        IDictionary<string, StringValues> queryParameters = ParseQuery(uri.Query);
        PropertyInfo[] propertyInfos = GetProperties<T>();

        foreach (PropertyInfo propertyInfo in propertyInfos)
        {
            string? parameterName = GetQueryStringParameterName(propertyInfo);

            // Properties without the attribute, or whose key is absent from the query, keep their
            // current values.
            if (parameterName is not null && queryParameters.TryGetValue(parameterName, out var queryValue))
            {
                object convertedValue = ConvertValue(queryValue, propertyInfo.PropertyType);
                propertyInfo.SetValue(component, convertedValue);
            }
        }
    }

    public static void UpdateQueryString<T>(
        this T component,
        NavigationManager navigationManager
    )
        where T : ComponentBase
    {
        if (!Uri.TryCreate(navigationManager.Uri, UriKind.RelativeOrAbsolute, out Uri? uri))
        {
            throw new InvalidOperationException(
                "The current url is not a valid URI. Url: " + navigationManager.Uri
            );
        }

        IDictionary<string, StringValues> queryParameters = ParseQuery(uri.Query);
        PropertyInfo[] propertyInfos = GetProperties<T>();

        foreach (PropertyInfo propertyInfo in propertyInfos)
        {
            string? parameterName = GetQueryStringParameterName(propertyInfo);
            // Unmarked properties are skipped, so only marked ones can add or remove query
            // entries.
            if (parameterName == null) continue;

            object? value = propertyInfo.GetValue(component);

            if (value == null)
            {
                // A null property value deletes its key, so clearing a nullable value also removes
                // it from the URL.
                queryParameters.Remove(parameterName);
            }
            else
            {
                string convertedValue = ConvertToString(value);
                // Assigning replaces any repeated values the key had, e.g. ?tag=a&tag=b becomes a
                // single tag entry.
                queryParameters[parameterName] = convertedValue;
            }
        }

        // The query is rebuilt from the dictionary below, and any #fragment is not carried over.
        string updatedUri = uri.GetComponents(
            UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path,
            UriFormat.UriEscaped
        );
        foreach (var kvp in queryParameters)
        {
            // Treat each value as a separate name-value pair, same name
            foreach (string singleValue in kvp.Value)
            {
                updatedUri = AddQueryString(updatedUri, kvp.Key, singleValue);
            }
        }

        // replace: false pushes a new history entry, and forceLoad: false keeps the navigation
        // inside the Blazor router.
        navigationManager.NavigateTo(updatedUri, forceLoad: false, replace: false);
    }

    /// <summary>
    /// Only the first of repeated values is used, e.g. ?id=4&amp;id=9 gives 4; text that doesn't
    /// parse for the target type, including an empty value for a number, makes ChangeType throw.
    /// </summary>
    private static object ConvertValue(StringValues value, Type type)
    {
        // Invariant culture keeps numbers and dates independent of the server's locale, e.g. "1.5"
        // reads as 1.5 everywhere. A nullable property takes its underlying type.
        return Convert.ChangeType(value[0]!, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    private static string ConvertToString(object value)
    {
        // Uses the same culture as ConvertValue, so 1.5 is written as "1.5" and true as "True",
        // both of which ConvertValue reads back.
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reflects on the compile-time T, not the runtime type, and includes non-public instance
    /// properties so private state can be marked too.
    /// </summary>
    private static PropertyInfo[] GetProperties<T>()
        where T : ComponentBase
    {
        return typeof(T).GetProperties(
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
        );
    }

    private static string? GetQueryStringParameterName(PropertyInfo property)
    {
        QueryStringParameterAttribute? attr = property.GetCustomAttribute<QueryStringParameterAttribute>();
        if (attr == null) return null;

        return attr.Name ?? property.Name;
    }

    private static Dictionary<string, StringValues> ParseQuery(string queryString) // Almost same as ASP.NET
    {
        Dictionary<string, StringValues> dictionary = new(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrEmpty(queryString)) return dictionary;

        // remove ? at the begining
        if (queryString.StartsWith("?")) queryString = queryString.Substring(1);

        string[] parameters = queryString.Split(
            ['&'],
            StringSplitOptions.RemoveEmptyEntries
        );
        foreach (string parameter in parameters)
        {
            // Only the first '=' splits name from value, so "x=a=b" gives value "a=b".
            int indexOfEqualSign = parameter.IndexOf('=');

            string name;
            string value;

            if (indexOfEqualSign >= 0)
            {
                name = WebUtility.UrlDecode(parameter.Substring(0, indexOfEqualSign));
                value = WebUtility.UrlDecode(parameter.Substring(indexOfEqualSign + 1));
            }
            else
            {
                // A bare name such as "flag" is stored with an empty value.
                name = WebUtility.UrlDecode(parameter);
                value = string.Empty;
            }

            // Repeated names collect into one StringValues in order, e.g. "a=1&A=2" gives a: [1,
            // 2].
            if (dictionary.TryGetValue(name, out StringValues existingValues))
            {
                dictionary[name] = StringValues.Concat(existingValues, value);
            }
            else
            {
                dictionary[name] = new StringValues(value);
            }
        }

        return dictionary;
    }

    private static string AddQueryString(string uri, string name, string value) // Like Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString
    {
        if (string.IsNullOrEmpty(uri))
        {
            throw new ArgumentException("URI cannot be null or empty.", nameof(uri));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException(
                "Parameter name cannot be null or empty.",
                nameof(name)
            );
        }

        string separator = (uri.Contains('?') ? (uri.EndsWith("?") || uri.EndsWith("&") ? "" : "&") : "?");
        // UrlEncode writes spaces as '+', which WebUtility.UrlDecode in ParseQuery turns back into
        // spaces.
        string encodedName = WebUtility.UrlEncode(name);
        string encodedValue = WebUtility.UrlEncode(value ?? string.Empty);
        return $"{uri}{separator}{encodedName}={encodedValue}";
    }
}
