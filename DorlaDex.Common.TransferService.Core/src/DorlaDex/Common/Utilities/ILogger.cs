namespace DorlaDex.Common.Utilities
{
    /// <summary>
    /// The logging contract every part of the tree writes through. Messages are strings or
    /// exceptions; Configure names the file the log goes to.
    /// </summary>
    public interface ILogger
    {
        void Configure(string logPath);

        void Info(object message);

        void Debug(object message);

        void Error(object message);
    }
}
