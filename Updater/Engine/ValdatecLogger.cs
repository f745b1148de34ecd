/*
 * Collects NuGet log messages as in-memory records and answers every file conflict with overwrite.
 * Each message is formatted with its arguments when it arrives and appended to Logs, which keeps
 * growing until Clear is called.
 */
using NuGet;
using System.Collections.Generic;

namespace Updater.Engine
{
  public class LogRecord
  {
    public MessageLevel Level
    {
      get;set;
    }
    public string Message
    {
      get;set;
    }

    public LogRecord(MessageLevel level, string msg)
    {
      this.Level = level;
      this.Message = msg;
    }

    public override string ToString()
    {
      return $"{this.Level.ToString()}: {this.Message}";
    }
  }


  public class ValdatecLogger : ILogger, IFileConflictResolver
  {
    public List<LogRecord> Logs { get; private set; }
    
    public ValdatecLogger()
    {
      Logs = new List<LogRecord>();
    }

    public void Log(NuGet.MessageLevel level, string message, params object[] args)
    {
      WriteLog(level, message, args);
    }

    public FileConflictResolution ResolveFileConflict(string message)
    {
      // Existing files are replaced without asking.
      return FileConflictResolution.Overwrite;
    }

    private void WriteLog(NuGet.MessageLevel level, string message, params object[] args)
    {
      // The message always passes through string.Format, so braces in it must be valid format
      // syntax even when no arguments are given.
      var rec = new LogRecord((MessageLevel)level, string.Format(message, args));
      Logs.Add(rec);
    }

    public void Clear()
    {
      Logs.Clear();
    }

  }
}
