/*
 * Starts a WPF application under the licence policy. Main builds the application and has the
 * policy initialize it. It then shows one window: the window's first render raises
 * FirstWindowShow, and its closing raises LastWindowClose. After Run returns, Main uninitializes
 * the policy. A FrameworkException from Initialize shows its message and ends Main before any
 * window exists.
 */
using System;
using System.Windows;
using Ellemex.Framework.Policy;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Wpf;
using Ellemex.License;

namespace Example
{
  /// <summary>
  /// A WPF application licensed through the policy: it does the host's part and no more.
  /// </summary>
  public class App : Application, ILicensedApplication
  {
    public EllemexApplicationId AppId
    {
      get { return EllemexApplicationId.ELLEMEXAPP_MEDIAHOME; }
    }

    /// <summary>
    /// The empty delegate lets Main raise this event without a null check, even when nothing has
    /// subscribed.
    /// </summary>
    public event EventHandler<FirstWindowShowEventArgs> FirstWindowShow = delegate { };

    public event EventHandler<LastWindowCloseEventArgs> LastWindowClose = delegate { };

    public void SetResource(string key, object value)
    {
      Resources[key] = value;
    }

    [STAThread]
    public static void Main()
    {
      App app = new App();
      Ellemex11Policy policy = new Ellemex11Policy(app);
      try
      {
        policy.Initialize();
      }
      catch (FrameworkException ex)
      {
        MessageBox.Show(ex.Message, "MediaHome");
        return;
      }

      Window window = new Window { Title = "MediaHome" };
      window.ContentRendered += delegate { app.FirstWindowShow(app, new FirstWindowShowEventArgs(window)); };
      window.Closed += delegate { app.LastWindowClose(app, new LastWindowCloseEventArgs(window)); };
      app.Run(window);
      policy.Uninitialize();
    }
  }
}
