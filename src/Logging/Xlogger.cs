using System;

namespace DRAVEVIA.CIU.Logging
{
    /// <summary>
    /// One named log of the CIU, written to its own file in the log folder and to the console.
    /// </summary>
    public class Xlogger
    {
        private readonly NLog.Logger m_Logger;

        public Xlogger(string name)
        {
            m_Logger = NLog.LogManager.GetLogger(name);
        }

        public string Name => m_Logger.Name;

        public void Debug(string message, Exception ex = null)
        {
            m_Logger.Debug(ex, message);
        }

        public void Info(string message, Exception ex = null)
        {
            m_Logger.Info(ex, message);
        }

        public void Warn(string message, Exception ex = null)
        {
            m_Logger.Warn(ex, message);
        }

        public void Error(string message, Exception ex = null)
        {
            m_Logger.Error(ex, message);
        }
    }
}
