using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace Ellemex.Framework.Toolkit
{
  /// <summary>
  /// Runs calls that may take long, such as license callbacks, without blocking the UI thread.
  /// </summary>
  public static class NonBlocking
  {
    /// <summary>
    /// Runs the call on another thread while the calling thread's dispatcher keeps processing, then
    /// hands back its result, or throws what it threw.
    /// </summary>
    public static T Invoke<T>(Func<T> call)
    {
      T result = default(T);
      ExceptionDispatchInfo error = null;
      DispatcherFrame frame = new DispatcherFrame();

      Thread worker = new Thread(delegate()
                                 {
                                   try
                                   {
                                     result = call();
                                   }
                                   catch (Exception ex)
                                   {
                                     error = ExceptionDispatchInfo.Capture(ex);
                                   }
                                   finally
                                   {
                                     // Setting Continue wakes the dispatcher, which then leaves the frame
                                     frame.Continue = false;
                                   }
                                 });
      worker.Start();
      Dispatcher.PushFrame(frame);

      if (null != error)
      {
        error.Throw();
      }

      return result;
    }
  }
}
