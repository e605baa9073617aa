using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// Hands out the loggers of the domain classes. The host program sets LoggerFactory; until then the loggers discard what they are given.
    /// </summary>
    public static class CommonLogger
    {
        public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

        public static ILogger GetCurrent(string categoryName)
        {
            return LoggerFactory.CreateLogger(categoryName);
        }

        public static ILogger GetCurrent(Type type)
        {
            return GetCurrent(type.FullName);
        }
    }
}
