using System;

namespace Ellemex.Framework.Toolkit
{
  /// <summary>
  /// An error of the framework, such as a failed or missing license initialization.
  /// </summary>
  public class FrameworkException : Exception
  {
    public FrameworkException(string message)
      : base(message)
    {
    }

    public FrameworkException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

  /// <summary>
  /// An error after which the application must end at once, such as a license refusing the start.
  /// </summary>
  public class ImmediateExitException : FrameworkException
  {
    public ImmediateExitException(string message)
      : base(message)
    {
    }

    public ImmediateExitException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
