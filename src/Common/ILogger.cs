using System;

namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// Logging calls used by the dialogs.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Debug(Exception ex, string message);

        void Error(string format, params object[] args);
    }
}
