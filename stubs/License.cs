// Stand-in for the maker's licensing library Ellemex.License and its licence server, which can't be
// had here. It always refuses: CheckAndInitLicense gives no licence, and the application adapter
// answers as for an unlicensed application. No key, setting or call lets it pass.
using System;
using System.Globalization;

namespace Ellemex.License
{
  public enum EllemexApplicationId
  {
    ELLEMEXAPP_MEDIAHOME = 1,
    NEROAPP_RAGEONE = 2,
    NEROAPP_RAGEONEPRO = 3
  }

  public enum CheckAndInitLicense_Flag
  {
    CHAINITLIC_SKIP_SHOW_EULA = 1
  }

  public enum GetApplicationNameEx_Flag
  {
    GET_LAN_BRAND = 1
  }

  public enum EnumBrandingId
  {
    BRANDID_NONE,
    BRANDID_BACK_IT_UP_AND_BURN_SUITE,
    BRANDID_MULTIMEDIA_SUITE,
    BRANDID_VISION_XTRA_SUITE,
    BRANDID_NEUTRAL_SUITE
  }

  public enum EnumSubBrandId
  {
    SUBBRANDID_FULL,
    SUBBRANDID_LITE,
    SUBBRANDID_ESSENTIALS,
    SUBBRANDID_TRIAL,
    SUBBRANDID_REBATE
  }

  public enum EllemexCompanyStringID
  {
    COMPSTR_COPYRIGHT_NOTICE,
    COMPSTR_BUSINESS_ADDRESS,
    COMPSTR_TRADEMARK_DISCLAIMER
  }

  public enum WebLinkId
  {
    WEBLINK_HOMEPAGE = 1,
    WEBLINK_SUPPORT = 2,
    WEBLINK_REGISTRATION = 3
  }

  public enum OnAppStart_Status
  {
    ONAPP_RESULT_DONT_PROCEED,
    ONAPP_RESULT_USER_CHOOSE_LANG,
    ONAPP_RESULT_USE_LANGUAGE
  }

  public enum EllemexApplicationFlags
  {
    NAPPF_START_UI = 1
  }

  public enum LicenseInitFlags
  {
    LICINIT_EENTIRE = 1
  }

  /// <summary>
  /// Thrown when the communication with the licence server fails.
  /// </summary>
  public class FatalErrorException : Exception
  {
  }

  /// <summary>
  /// The licence of one application.
  /// </summary>
  public interface IApplicationLicense
  {
    string GetApplicationName();
    string GetApplicationNameEx(GetApplicationNameEx_Flag flag);
    string GetProductName();
    void GetBranding(out EnumBrandingId brandingId, out EnumSubBrandId subBrandId);
    bool IsLanguageAllowed(CultureInfo culture);
  }

  /// <summary>
  /// Global entry points of the licensing library.
  /// </summary>
  public static class Global
  {
    private const long LicenseVersion = 11;

    public static void EnableOldGenProducts(bool enable)
    {
    }

    public static long GetEllemexLicenseVersion()
    {
      return LicenseVersion;
    }

    /// <summary>
    /// Checks the licence of the application, showing the EULA; the stand-in server grants none.
    /// </summary>
    public static IApplicationLicense CheckAndInitLicense(EllemexApplicationId appId)
    {
      return CheckAndInitLicense(appId, LicenseVersion, null, 0);
    }

    /// <summary>
    /// Checks the licence of the application for a licence version; the stand-in server grants none.
    /// </summary>
    public static IApplicationLicense CheckAndInitLicense(EllemexApplicationId appId, long version, string serialNumber,
                                                          CheckAndInitLicense_Flag flags)
    {
      return null;
    }
  }

  /// <summary>
  /// The licence's view of the running application.
  /// </summary>
  public interface IEllemexApplication
  {
    OnAppStart_Status OnAppStart(EllemexApplicationId appId, EllemexApplicationFlags flags, LicenseInitFlags initFlags,
                                 IntPtr parentWindow, CultureInfo culture);
    bool OnShowMainWindow(IntPtr mainWindow);
    bool OnCloseMainWindow(IntPtr mainWindow);
    void OnAppExit();
    bool CheckAndDisplayApplication(EllemexApplicationId appId, IntPtr parentWindow, string caption, string message,
                                    int flags, ref bool allowed);
  }

  /// <summary>
  /// Answers as for an application without a licence.
  /// </summary>
  public class CEllemexApplicationAdapter : IEllemexApplication, IDisposable
  {
    public OnAppStart_Status OnAppStart(EllemexApplicationId appId, EllemexApplicationFlags flags,
                                        LicenseInitFlags initFlags, IntPtr parentWindow, CultureInfo culture)
    {
      return OnAppStart_Status.ONAPP_RESULT_DONT_PROCEED;
    }

    public bool OnShowMainWindow(IntPtr mainWindow)
    {
      return false;
    }

    public bool OnCloseMainWindow(IntPtr mainWindow)
    {
      return false;
    }

    public void OnAppExit()
    {
    }

    public bool CheckAndDisplayApplication(EllemexApplicationId appId, IntPtr parentWindow, string caption,
                                           string message, int flags, ref bool allowed)
    {
      allowed = false;
      return false;
    }

    public void Dispose()
    {
    }
  }

  /// <summary>
  /// The maker's company texts.
  /// </summary>
  public interface ICompanyData
  {
    string GetCompanyRelatedString(EllemexCompanyStringID id);
  }

  public class CCompanyDataAdapter : ICompanyData
  {
    public string GetCompanyRelatedString(EllemexCompanyStringID id)
    {
      switch (id)
      {
        case EllemexCompanyStringID.COMPSTR_COPYRIGHT_NOTICE:
          return "Copyright (C) Ellemex.\nAll rights reserved.";
        case EllemexCompanyStringID.COMPSTR_BUSINESS_ADDRESS:
          return "Ellemex\nMain Street 1\n10000 Sample City";
        case EllemexCompanyStringID.COMPSTR_TRADEMARK_DISCLAIMER:
          return "Ellemex is a trademark of Ellemex. Other names are the trademarks of their owners.";
        default:
          throw new ArgumentOutOfRangeException("id");
      }
    }
  }

  /// <summary>
  /// A web address of the maker.
  /// </summary>
  public interface IWebLink
  {
    string GetURL();
  }

  public class CWebLinkAdapter : IWebLink
  {
    private readonly WebLinkId linkId;
    private readonly CultureInfo culture;

    public CWebLinkAdapter(WebLinkId linkId, CultureInfo culture)
    {
      if (!Enum.IsDefined(typeof(WebLinkId), linkId))
      {
        throw new ArgumentOutOfRangeException("linkId");
      }

      this.linkId = linkId;
      this.culture = culture;
    }

    public string GetURL()
    {
      string page = linkId.ToString().Substring("WEBLINK_".Length).ToLowerInvariant();
      return "https://www.ellemex.com/" + culture.TwoLetterISOLanguageName + "/" + page;
    }
  }
}
