/*
 * Defines log messages that pair a text with a category label, a settings object for a logger, and
 * a logger contract. Each subclass passes its fixed label to the base constructor; Debug and Info
 * messages also carry a Brief or Verbose level. Implementations receive a file path and policy
 * through Configure, then take each message kind or an exception through overloaded Log methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Threading;

namespace Agilent.MicroArrayScanner.LogLib
{
  public class OldLogMsg
  {
    /// <summary>
    /// Protected setters mean only this class and subclasses can assign text and label.
    /// </summary>
    public String Message { get; protected set; }
    public String Type { get; protected set; }

    public OldLogMsg(String msg, String type)
    {
      Message = msg;
      Type = type;
    }

    public OldLogMsg() { }
  }

  public sealed class DebugMsg : OldLogMsg
  {
    public enum DebugLevel { Brief, Verbose };
    public DebugLevel Level { get; private set; }

    public DebugMsg(DebugLevel lvl, String msg)
      : base(msg, "Debug")
    {
      Level = lvl;
    }

    public DebugMsg() { }
  }

  public sealed class ErrorMsg : OldLogMsg
  {
    private ErrorMsg() { }
  }

  public sealed class WarningMsg : OldLogMsg
  {
    public WarningMsg(String msg)
      : base(msg, "Warning")
    {}

    private WarningMsg() { }
  }

  public sealed class InfoMsg : OldLogMsg
  {
    public enum LogLevel { Brief, Verbose };
    public LogLevel Level { get; private set; }

    public InfoMsg(LogLevel lvl, String msg)
      : base(msg, "Info")
    {
      Level = lvl;
    }

    private InfoMsg() { }
  }

  public class RnDLogPolicy
  {
    public RnDLogPolicy()
    {
      // Defaults: size limit 2,000,000, stack frames off, Brief debug level; callers may override
      // each.
      this.MaxFileSize = 2000000;
      this.LogStackFrameEnabled = false;
      this.DebugLevel = DebugMsg.DebugLevel.Brief;
    }

    public uint MaxFileSize { get; set; }
    public bool LogStackFrameEnabled { get; set; }
    public DebugMsg.DebugLevel DebugLevel { get; set; }
  }

  interface IRnDLogger
  {
    void Configure(string logFilePath, RnDLogPolicy policy);
    void Log(ErrorMsg msg);
    void Log(DebugMsg msg);
    void Log(WarningMsg msg);
    void Log(InfoMsg msg);
    void Log(Exception ex);
  }
}
