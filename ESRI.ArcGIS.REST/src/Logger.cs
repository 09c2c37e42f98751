using System;
using System.Web;
using System.IO;
using System.Web.UI;

namespace ESRI.ArcGIS.REST
{
  public static class Logger
  {       
    public static void Debug(string message)
    {
      Append(message, LogPriority.DEBUG);
    }

    public static void Info(string message)
    {
      Append(message, LogPriority.INFO);
    }

    public static void Warn(string message)
    {
      Warn(message, null);
    }

    public static void Warn(string message, Exception e)
    {
      Append(message, LogPriority.WARN, e);
    }

    public static void Error(string message)
    {
      Error(message, null);
    }

    public static void Error(string message, Exception e)
    {
      Append(message, LogPriority.ERROR, e);
    }

    public static void Fatal(string message)
    {
      Fatal(message, null);
    }

    public static void Fatal(string message, Exception e)
    {
      Append(message, LogPriority.FATAL, e);
    }

    private static StreamWriter _sw;

    // Open log file for appending
    static Logger()
    {
      string logFileStr = RestUtils.GetRestAppConfig(HttpContext.Current).RestConfig.Logging.Filename;

      if (!string.IsNullOrEmpty(logFileStr) && logFileStr.StartsWith("~"))
        logFileStr = HttpContext.Current.Server.MapPath(logFileStr);

      if (string.IsNullOrEmpty(logFileStr))
        return;

      try
      {
        if (!File.Exists(logFileStr))
        {
          // Create file if it doesn't exist yet
          FileStream fsLog = File.Create(logFileStr);
          fsLog.Close();
        }
        _sw = File.AppendText(logFileStr);
      }
      catch
      {
        _sw = null;
      }
    }

    // Writes to the log
    // * If the log file hasn't opened, the call is ignored.
    // * Write errors are ignored silently.
    public static void WriteLogMessage(string message)
    {
      WriteLogMessage(message, null);
    }

    // Write a log entry with exception
    public static void WriteLogMessage(string message, Exception e)
    {

      if (_sw == null)
        return;

      try
      {
        lock (_sw) // Synchronize access to the shared writer
        {
          _sw.Write("\r\nLog Entry : ");
          _sw.WriteLine("{0}", DateTime.Now.ToString());
          _sw.WriteLine("  {0}", message);
          _sw.WriteLine("  {0}", HttpContext.Current.Request.Url);
          if (e != null && !string.IsNullOrEmpty(e.Message))
            _sw.WriteLine(string.Format("  :{0}", e.Message));
          _sw.WriteLine("-------------------------------");
          _sw.Flush();
        }
      }
      catch
      {
        // Ignore the exception and continue
      }
    }

    public static void Append(string message, LogPriority level)
    {
      Append(message, level, null);
    }

    public static void Append(string message, LogPriority level, Exception e)
    {
			int logLevel = (int)RestUtils.GetRestAppConfig(HttpContext.Current).RestConfig.Logging.LogLevel;

      // No logging
      if (logLevel == (int)LogPriority.OFF)
      {
        return;
      }
      
      // Log level is equal or above the priority
      if (logLevel >= ((int)level))
      {
        string logMessage = string.Format("{0:8}:{1}", Enum.GetName(typeof(LogPriority), level), message);
        WriteLogMessage(logMessage, e);
      }
    }
  }

  /// <summary>
  /// The request handlers' own entry to the log: each call goes to the static Logger.
  /// </summary>
  public class RequestLogger
  {
    public void Info(string message) { Logger.Info(message); }
    public void Error(string message) { Logger.Error(message); }
    public void Error(string message, Exception e) { Logger.Error(message, e); }
    public void WriteLogMessage(string message) { Logger.WriteLogMessage(message); }
    public void Append(string message, LogPriority level) { Logger.Append(message, level); }
    public void Append(string message, LogPriority level, Exception e) { Logger.Append(message, level, e); }
  }
}
