namespace Shared.Logging.Logger
{
    /// <summary>Writes Debug, Info and Error messages.</summary>
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }
}
