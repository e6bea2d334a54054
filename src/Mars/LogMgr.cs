/*
 * Routes log messages through the shared LogMgr to the devices bound in its LogSetting, one device
 * per location. Each call drops messages below the setting's level, formats the text once and
 * hands the same string to every bound device. Binding a second device at a location replaces the
 * first.
 */
using System.Collections.Generic;

namespace Mars.Core
{
    /// <summary>
    /// Levels compare by declared position, so DEBUG is lowest and ERROR highest; reordering them
    /// changes what Level filters out.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR,
    }

    public enum LogDeviceLocation
    {
        CONSOLE,
    }

    /// <summary>Where log lines go.</summary>
    public abstract class LogDevice
    {
        public abstract void Write(LogLevel level, string message);
    }

    /// <summary>Writes through Unity's Debug.Log (errors through Debug.LogError).</summary>
    public class UnityLoggerDevice : LogDevice
    {
        readonly bool withTime;

        /// <param name="withTime">Prefix each line with the time of day.</param>
        public UnityLoggerDevice(bool withTime)
        {
            this.withTime = withTime;
        }

        public override void Write(LogLevel level, string message)
        {
            // For example "[INFO] started", or "14:03:07.250 [INFO] started" with the time prefix.
            string line = "[" + level + "] " + message;
            if (withTime)
                line = System.DateTime.Now.ToString("HH:mm:ss.fff ") + line;
            // WARNING goes through Debug.Log like DEBUG and INFO; only ERROR uses LogError.
            if (level == LogLevel.ERROR)
                UnityEngine.Debug.LogError(line);
            else
                UnityEngine.Debug.Log(line);
        }
    }

    public class LogSetting
    {
        internal readonly Dictionary<LogDeviceLocation, LogDevice> devices = new Dictionary<LogDeviceLocation, LogDevice>();

        /// <summary>Messages below this level are dropped.</summary>
        public LogLevel Level = LogLevel.DEBUG;

        public void BindDevice(LogDeviceLocation location, LogDevice device)
        {
            devices[location] = device;
        }
    }

    /// <summary>
    /// Writes messages at or above GSetting.Level to every bound device. The (format, args) forms
    /// use string.Format.
    /// </summary>
    public class LogMgr
    {
        public static LogMgr Instance = new LogMgr();

        public readonly LogSetting GSetting = new LogSetting();

        void Write(LogLevel level, string format, object[] args)
        {
            // Checked before formatting, so a dropped message, or one logged while no device is
            // bound, costs no string.Format.
            if (level < GSetting.Level || GSetting.devices.Count == 0)
                return;
            // Without args the text is used as is, so braces in a plain message are not parsed;
            // with args, a malformed format throws FormatException to the caller.
            string message = args != null && args.Length > 0 ? string.Format(format, args) : format;
            foreach (var device in GSetting.devices.Values)
                device.Write(level, message);
        }

        public void Debug(string message) { Write(LogLevel.DEBUG, message, null); }
        public void Debug(string format, params object[] args) { Write(LogLevel.DEBUG, format, args); }
        public void Info(string message) { Write(LogLevel.INFO, message, null); }
        public void Info(string format, params object[] args) { Write(LogLevel.INFO, format, args); }
        public void Warning(string message) { Write(LogLevel.WARNING, message, null); }
        public void Warning(string format, params object[] args) { Write(LogLevel.WARNING, format, args); }
        public void Error(string message) { Write(LogLevel.ERROR, message, null); }
        public void Error(string format, params object[] args) { Write(LogLevel.ERROR, format, args); }
    }
}
