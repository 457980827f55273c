using System;
using System.Windows;
using Ellemex.License;

namespace Ellemex.Framework.Wpf
{
  /// <summary>
  /// The application a policy licenses; the application implements it and hands itself to the policy.
  /// Startup and Exit are those of System.Windows.Application.
  /// </summary>
  public interface ILicensedApplication
  {
    EllemexApplicationId AppId { get; }

    event StartupEventHandler Startup;

    event ExitEventHandler Exit;

    /// <summary>
    /// Raised when the application's first window is shown.
    /// </summary>
    event EventHandler<FirstWindowShowEventArgs> FirstWindowShow;

    /// <summary>
    /// Raised when the application's last window is closed.
    /// </summary>
    event EventHandler<LastWindowCloseEventArgs> LastWindowClose;

    /// <summary>
    /// Stores a value in the application's resources.
    /// </summary>
    void SetResource(string key, object value);
  }

  public class FirstWindowShowEventArgs : EventArgs
  {
    public FirstWindowShowEventArgs(Window firstWindow)
    {
      FirstWindow = firstWindow;
    }

    public Window FirstWindow { get; private set; }
  }

  public class LastWindowCloseEventArgs : EventArgs
  {
    public LastWindowCloseEventArgs(Window lastWindow)
    {
      LastWindow = lastWindow;
    }

    public Window LastWindow { get; private set; }
  }
}
