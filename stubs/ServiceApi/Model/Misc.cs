// Stand-in for the service client API library (static helpers, logging hook and the
// namespaces the callers import), written from its callers in 00*/src.
using System;
using System.Text.RegularExpressions;

namespace NetLimiter
{
    /// <summary>
    /// Links the client opens for help: a placeholder product address unless the environment
    /// variable named beside it gives another.
    /// </summary>
    public static class Common
    {
        public static string FltEdPathHelpLink { get; set; } =
            Link("NLCLIENT_FLTED_PATH_HELP_URL", "https://product.example/docs/filters/path-equals");

        public static string FltEdDnsNameHelpLink { get; set; } =
            Link("NLCLIENT_FLTED_DNSNAME_HELP_URL", "https://product.example/docs/filters/domain-name");

        private static string Link(string variable, string defaultLink)
        {
            string link = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrWhiteSpace(link) ? defaultLink : link.Trim();
        }
    }

    /// <summary>
    /// The logging hook of the service library: set LoggerFactory once at start-up.
    /// </summary>
    public static class Logging
    {
        public interface ILogger
        {
            void Error(Exception ex, string message);
        }

        public interface ILoggerFactory
        {
            ILogger GetLogger(string name);
        }

        public static ILoggerFactory LoggerFactory { get; set; }

        /// <summary>The named logger of the factory set, or null while none is set.</summary>
        public static ILogger GetLogger(string name)
        {
            var factory = LoggerFactory;
            return factory == null ? null : factory.GetLogger(name);
        }
    }

    /// <summary>
    /// A logger factory that writes through NLog.
    /// </summary>
    public class NLogFactory : Logging.ILoggerFactory
    {
        public Logging.ILogger GetLogger(string name)
        {
            return new NLogLogger(NLog.LogManager.GetLogger(name));
        }

        private sealed class NLogLogger : Logging.ILogger
        {
            private readonly NLog.Logger _logger;

            public NLogLogger(NLog.Logger logger)
            {
                _logger = logger;
            }

            public void Error(Exception ex, string message)
            {
                _logger.Error(ex, message);
            }
        }
    }
}

namespace NetLimiter.Service
{
    public static class PathHelper
    {
        // A dotted version (2 to 4 numbers) that fills a whole '_'-separated part of a path
        // segment, as in a store package folder "Name_1.2.3.0_x64__publisher".
        private static readonly Regex VersionPart = new Regex(@"(?<=^|[_\\/])\d+(\.\d+){1,3}(?=$|[_\\/])", RegexOptions.CultureInvariant);

        /// <summary>
        /// Replaces the version numbers in a path with "*", so that every version of a store
        /// app gives the same text.
        /// </summary>
        public static string ReplaceVersionWithAsterisk(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return VersionPart.Replace(path, "*");
        }
    }
}

namespace NetLimiter.Service.Properties
{
    /// <summary>The service library's resources; the callers only alias the class.</summary>
    public class Resources
    {
    }
}

namespace NetLimiter.Service.TimeSpan
{
    // Callers alias NetLimiter.Service.TimeSpan; it is a namespace, not a type, so that
    // TimeSpan in files that also use System stays System.TimeSpan.
    internal static class Placeholder
    {
    }
}

namespace NetLimiter.Service.Api
{
    internal static class Placeholder
    {
    }
}

namespace NetLimiter.CNN
{
    internal static class Placeholder
    {
    }
}

namespace NetLimiter.Lang
{
    internal static class Placeholder
    {
    }
}
