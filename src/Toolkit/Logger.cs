using System.Diagnostics;

namespace Ellemex.Framework.Toolkit
{
  /// <summary>
  /// Writes the framework's errors, warnings and debug messages through System.Diagnostics.Trace.
  /// </summary>
  public static class Logger
  {
    /// <summary>
    /// Writes an error with its details, such as an exception.
    /// </summary>
    public static void Error(string message, params object[] details)
    {
      Trace.TraceError(WithDetails(message, details));
    }

    /// <summary>
    /// Writes a warning with its details, such as an exception or a culture.
    /// </summary>
    public static void Warn(string message, params object[] details)
    {
      Trace.TraceWarning(WithDetails(message, details));
    }

    public static void ErrorFormat(string format, params object[] args)
    {
      Trace.TraceError(format, args);
    }

    public static void WarnFormat(string format, params object[] args)
    {
      Trace.TraceWarning(format, args);
    }

    public static void DebugFormat(string format, params object[] args)
    {
      Trace.TraceInformation(format, args);
    }

    private static string WithDetails(string message, object[] details)
    {
      return 0 == details.Length ? message : message + ": " + string.Join("; ", details);
    }
  }
}
