using DorlaDex.Common.Utilities;
using Serilog;

namespace DorlaDex.Common.Loggers.SeriLog
{
    /// <summary>
    /// ILogger over Serilog. Until Configure names a file nothing is written; after it, each
    /// message goes to that file, rolled daily. An Exception is logged with its stack trace.
    /// </summary>
    public class Logger : Utilities.ILogger
    {
        private Serilog.ILogger log = Serilog.Core.Logger.None;

        public void Configure(string logPath)
        {
            log = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(logPath, rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }

        public virtual void Info(object message)
        {
            Write(Serilog.Events.LogEventLevel.Information, message);
        }

        public virtual void Debug(object message)
        {
            Write(Serilog.Events.LogEventLevel.Debug, message);
        }

        public virtual void Error(object message)
        {
            Write(Serilog.Events.LogEventLevel.Error, message);
        }

        private void Write(Serilog.Events.LogEventLevel level, object message)
        {
            if (message is Exception ex)
            {
                log.Write(level, ex, "{Message}", ex.Message);
            }
            else
            {
                log.Write(level, "{Message:l}", message);
            }
        }
    }
}
