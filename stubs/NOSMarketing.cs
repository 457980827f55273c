// Stand-ins for the maker's marketing services NOSProductRegistrationLib (the product registration
// dialog) and NOSUsageStatisticsLib (usage statistics), which can't be had here. There is no dialog
// to show and nothing is sent.
namespace NOSProductRegistrationLib
{
  public struct _RemotableHandleUnion
  {
    public int hInproc;
    public int hRemote;
  }

  /// <summary>
  /// The activation context handed to the registration dialog.
  /// </summary>
  public struct _RemotableHandle
  {
    public int fContext;
    public _RemotableHandleUnion u;
  }

  public interface INOSMarketingRegistration
  {
    bool ShouldDialogBeShown();
    void ShowDialog(ref _RemotableHandle activationContext);
  }

  public class NOSMarketingRegistrationClass : INOSMarketingRegistration
  {
    public bool ShouldDialogBeShown()
    {
      return false;
    }

    public void ShowDialog(ref _RemotableHandle activationContext)
    {
    }
  }
}

namespace NOSUsageStatisticsLib
{
  public interface INOSMarketingCollectApplicationInfo
  {
    void ApplicationWasStarted(uint appId);
    void ApplicationWasClosed(uint appId);
  }

  public class NOSMarketingCollectApplicationInfoClass : INOSMarketingCollectApplicationInfo
  {
    public void ApplicationWasStarted(uint appId)
    {
    }

    public void ApplicationWasClosed(uint appId)
    {
    }
  }
}
