/*
 * Extension guards that throw ArgumentNullException or ArgumentException for missing or disallowed
 * argument values. DebuggerStepThrough keeps the debugger from stepping into them.
 */
using System.Diagnostics;

namespace System
{
    [DebuggerStepThrough]
    public static class GuardExtensions
    {
        /// <summary>
        /// Whitespace counts as empty, so "  " throws just like null or "".
        /// </summary>
        public static void ThrowIfNullOrEmpty(this string value, string argument)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(argument);
        }

        public static void ThrowIfNullOrEmpty(this string value, string argument, string message)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(argument, message);
        }

        public static void ThrowIfNull(this object obj, string argument)
        {
            if (obj == null) throw new ArgumentNullException(argument);
        }

        /// <summary>
        /// For a Guid, Guid.Empty is treated as missing. The single string becomes the exception's
        /// parameter name, combining the argument with the phrase.
        /// </summary>
        public static void ThrowIfNull(this Guid value, string argument)
        {
            if (value == Guid.Empty) throw new ArgumentNullException(argument + " must not be empty");
        }


        public static void ThrowIfNull(this object value, string argument, string message)
        {
            if (value == null) throw new ArgumentNullException(argument, message);
        }

        /// <summary>
        /// Limited to value types and compared with Equals. For example, passing 0 as
        /// notAllowedValue rejects a zero value with an ArgumentException that names the argument.
        /// </summary>
        public static void ThrowIfNotAllowed<T>(this T value, T notAllowedValue, string argument, string message)
        where T : struct
        {
            if (value.Equals(notAllowedValue)) throw new ArgumentException(message, argument);
        }

    }
}
