/*
 * Extension methods that throw argument exceptions when a string is null, empty or whitespace, an
 * object is null, a Guid is empty, or a struct equals a disallowed value. Each returns nothing and
 * only throws, so a caller can use one as a single-line precondition check.
 */
#nullable enable
namespace System;

using System;
using System.Diagnostics;

[DebuggerStepThrough]
public static class GuardExtensions
{
    public static void ThrowIfNullOrEmpty([NotNull] this string value, string argument)
    {
        // Whitespace-only text such as "  " also throws.
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(argument);
    }

    public static void ThrowIfNullOrEmpty([NotNull] this string value, string argument, string message)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(argument, message);
    }

    public static void ThrowIfNull([NotNull] this object obj, string argument)
    {
        if (obj == null)
            throw new ArgumentNullException(argument);
    }

    public static void ThrowIfNull(this Guid value, string argument)
    {
        // The single-string constructor sets the parameter name, so the combined text becomes
        // ParamName rather than Message.
        if (value == Guid.Empty)
            throw new ArgumentNullException(argument + " must not be empty");
    }

    public static void ThrowIfNull([NotNull] this object value, string argument, string message)
    {
        if (value == null) throw new ArgumentNullException(argument, message);
    }

    public static void ThrowIfNotAllowed<T>(this T value, T notAllowedValue, string argument, string message) where T : struct
    {
        if (value.Equals(notAllowedValue)) throw new ArgumentException(message, argument);
    }
}
