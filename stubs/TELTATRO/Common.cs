// Stand-in for the maker's TELTATRO.Common libraries (not served here): logging to the console and
// the exception helper, with only the members this project calls.
namespace TELTATRO.Common.Logging
{
    public sealed class LogMetaData
    {
        private LogMetaData(string? tenantCode) => TenantCode = tenantCode;

        public string? TenantCode { get; }

        public static LogMetaData None { get; } = new(null);

        public static LogMetaData Create(string? tenantCode) => new(tenantCode);
    }

    public interface IErrorLogger
    {
        void AddToErrorLog(Exception exception, LogMetaData? logMetaData = null);
        void AddToErrorLog(Exception exception, string title, string suggestion, string? details = null, string? tenantCode = null);
        void AddWarningToErrorLog(string message, LogMetaData? logMetaData = null);
        void AddToSystemLog(string message, LogMetaData? logMetaData = null);
    }
}

namespace TELTATRO.Common.SimpleLogging.Console
{
    using TELTATRO.Common.Logging;
    using TELTATRO.Common.OtherExtensions;

    public class ConsoleErrorLogger : IErrorLogger
    {
        public void AddToErrorLog(Exception exception, LogMetaData? logMetaData = null) =>
            Write(System.Console.Error, "ERROR", exception.GetAllMessages(), logMetaData?.TenantCode);

        public void AddToErrorLog(Exception exception, string title, string suggestion, string? details = null, string? tenantCode = null) =>
            Write(System.Console.Error, "ERROR", $"{title}: {exception.GetAllMessages()} {suggestion} {details}".TrimEnd(), tenantCode);

        public void AddWarningToErrorLog(string message, LogMetaData? logMetaData = null) =>
            Write(System.Console.Error, "WARN", message, logMetaData?.TenantCode);

        public void AddToSystemLog(string message, LogMetaData? logMetaData = null) =>
            Write(System.Console.Out, "INFO", message, logMetaData?.TenantCode);

        private static void Write(TextWriter writer, string level, string message, string? tenantCode) =>
            writer.WriteLine(string.IsNullOrEmpty(tenantCode) ? $"[{level}] {message}" : $"[{level}] [{tenantCode}] {message}");
    }
}

namespace TELTATRO.Common.OtherExtensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception followed by those of its inner exceptions.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (Exception? current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(" --> ", messages);
        }
    }
}
