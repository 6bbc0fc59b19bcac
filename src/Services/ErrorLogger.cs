/*
 * Logs exceptions with Serilog to a file in the launcher's base directory. Shared mode lets
 * several processes append to that file, and buffered lines reach disk within about a second.
 */
using System;
using System.IO;
using Serilog;

namespace Launcher.Services
{
    /// <summary>
    /// Writes errors to Launcher.log beside the launcher.
    /// </summary>
    public class ErrorLogger : IErrorLogger
    {
        public static string LogPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Launcher.log");

        private readonly ILogger _logger = new LoggerConfiguration()
            .WriteTo.File(LogPath, shared: true, flushToDiskInterval: TimeSpan.FromSeconds(1))
            .CreateLogger();

        public void ErrorException(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }
    }
}
