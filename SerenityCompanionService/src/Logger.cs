/*
 * Echoes info, error and debug messages to the console when the process is interactive, then
 * always passes them on to the base logger's matching method.
 */
using System;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService
{
    public class Logger : DorlaDex.Common.Loggers.SeriLog.Logger
    {
        public override void Info(object message)
        {
            // UserInteractive is false when running as a Windows service, so there only the base
            // logger records messages.
            if (Environment.UserInteractive)
            {
                Console.WriteLine(message);
            }

            base.Info(message);
        }

        public override void Error(object message)
        {
            if (Environment.UserInteractive)
            {
                Console.WriteLine(message);
            }

            base.Error(message);
        }

        public override void Debug(object message)
        {
            if (Environment.UserInteractive)
            {
                Console.WriteLine(message);
            }

            base.Debug(message);
        }
    }
}
