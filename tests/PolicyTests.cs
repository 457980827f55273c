using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Ellemex.Framework.Policy;
using Ellemex.Framework.Toolkit;
using Ellemex.License;
using SolutionExplorerCLI;
using Xunit;

namespace MediaHome.Wpf.Tests
{
  /// <summary>
  /// The policy's jobs that run without WPF; the licence stand-in refuses, so what lies behind
  /// Initialize is tried as the policy joins it, from an installation file the tests write.
  /// </summary>
  public class PolicyTests : IDisposable
  {
    private const EllemexApplicationId AppId = EllemexApplicationId.ELLEMEXAPP_MEDIAHOME;
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own folder.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly Ellemex11Policy policy = new Ellemex11Policy(null);

    public PolicyTests()
    {
      Directory.CreateDirectory(folder);
      string installationFile = Path.Combine(folder, "installation.xml");
      // Three languages are installed, and the executable lies in the test folder, so HelpLauncher
      // looks for help files there.
      File.WriteAllText(installationFile,
        "<installation><application id='" + (int)AppId + "' productLine='MediaHome' version='11.0' path='"
        + Path.Combine(folder, "MediaHome.exe") + "' language='de-DE' languages='de-DE en-US fr-FR' /></installation>");
      // The variable is process-wide; SEFactory reads the file it names when it creates an
      // explorer.
      Environment.SetEnvironmentVariable("ELLEMEX_INSTALLATION_FILE", installationFile);
    }

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }

    [Fact]
    public void CompanyTextsPutCopyrightAndAddressOnOneLine()
    {
      CultureInfo ci = new CultureInfo("en-US");
      ICompanyData company = new CCompanyDataAdapter();

      Assert.Equal(company.GetCompanyRelatedString(EllemexCompanyStringID.COMPSTR_COPYRIGHT_NOTICE).Replace("\n", " "),
                   policy.GetCopyright(ci));
      Assert.Equal(company.GetCompanyRelatedString(EllemexCompanyStringID.COMPSTR_BUSINESS_ADDRESS).Replace("\n", " "),
                   policy.GetCompanyAddress(ci));
      Assert.Equal(company.GetCompanyRelatedString(EllemexCompanyStringID.COMPSTR_TRADEMARK_DISCLAIMER),
                   policy.GetTrademarkDisclaimer(ci));
    }

    [Fact]
    public void LicenseWeblinkIsNullForAnIdTheLicenseDoesNotKnow()
    {
      CultureInfo ci = new CultureInfo("de-DE");

      Assert.NotNull(policy.GetLicenseWeblink((int)WebLinkId.WEBLINK_SUPPORT, ci));
      // 999 is no WebLinkId value; the test expects null rather than an exception.
      Assert.Null(policy.GetLicenseWeblink(999, ci));
    }

    [Fact]
    public void GuardedCallsThrowBeforeInitialize()
    {
      CultureInfo ci = new CultureInfo("en-US");

      Assert.Throws<FrameworkException>(() => policy.GetApplicationId());
      Assert.Throws<FrameworkException>(() => policy.IsLanguageAllowed(ci));
      Assert.Throws<FrameworkException>(() => policy.FindAvailableCulture(ci));
      Assert.Throws<FrameworkException>(() => policy.FindAvailableCulture("en-US"));
      Assert.Throws<FrameworkException>(() => policy.GetStartupCulture());
      Assert.Throws<FrameworkException>(() => policy.StartEllemexApplication(EllemexApplicationId.NEROAPP_RAGEONE, null));
      Assert.False(policy.LaunchHelp(ci));
    }

    [Fact]
    public void CulturesAreInstalledOnesTheFilterAllows()
    {
      ApplicationInstallationInfo installation = SEFactory.CreateSolutionExplorerInstance((int)AppId)[(int)AppId];
      // The filter rejects fr-FR, so only de-DE and en-US count as available.
      CultureInfoHelper helper = new CultureInfoHelper(installation.GetAppInstalledLanguages(), ci => "fr-FR" != ci.Name);

      Assert.Equal("en-US", helper.FindAvailableCulture(new CultureInfo("en-US")).Name);
      // de-AT is not installed; the second lookup matches it to de-DE through the shared language
      // code "de".
      Assert.Equal("de-DE", helper.FindAvailableCulture("de-AT").Name);
      // fr-FR is filtered out and no other French culture is installed, so both lookups give null.
      Assert.Null(helper.FindAvailableCulture("fr-FR"));
      // The CultureInfo constructor throws an ArgumentException here, which the helper turns into
      // null.
      Assert.Null(helper.FindAvailableCulture("not a culture"));
    }

    [Fact]
    public void HelpOpensTheInstalledFileOfTheNearestLanguage()
    {
      // Mono's shell runs an executable file itself, so the German help file is a script
      string helpFile = Path.Combine(folder, "MediaHome.de-DE.chm");
      File.WriteAllText(helpFile, "#!/bin/sh\n");
      Process.Start("chmod", "+x " + helpFile).WaitForExit();
      SolutionExplorer explorer = SEFactory.CreateSolutionExplorerInstance((int)AppId);
      CultureInfoHelper helper = new CultureInfoHelper(explorer[(int)AppId].GetAppInstalledLanguages(), ci => true);
      HelpLauncher launcher = new HelpLauncher(AppId, "MediaHome", helper, explorer);

      // No Italian culture is installed, so the lookup fails.
      Assert.False(launcher.LaunchHelp(new CultureInfo("it-IT")));
      // en-US is available, but no English help file exists.
      Assert.False(launcher.LaunchHelp(new CultureInfo("en-US")));
      // de-AT resolves to de-DE, whose file exists, so the process starts.
      Assert.True(launcher.LaunchHelp(new CultureInfo("de-AT")));
    }
  }
}
