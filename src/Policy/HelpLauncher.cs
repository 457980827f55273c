using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Ellemex.Framework.Toolkit;
using Ellemex.License;
using SolutionExplorerCLI;

namespace Ellemex.Framework.Policy
{
  /// <summary>
  /// Opens an application's help file; the file of a language is named
  /// "&lt;application name&gt;.&lt;culture name&gt;.chm" and lies beside the application's executable.
  /// </summary>
  public class HelpLauncher
  {
    private readonly EllemexApplicationId appId;
    private readonly string appName;
    private readonly CultureInfoHelper cultureInfoHelper;
    private readonly SolutionExplorer solutionExplorer;

    public HelpLauncher(EllemexApplicationId appId, string appName, CultureInfoHelper cultureInfoHelper,
                        SolutionExplorer solutionExplorer)
    {
      this.appId = appId;
      this.appName = appName;
      this.cultureInfoHelper = cultureInfoHelper;
      this.solutionExplorer = solutionExplorer;
    }

    /// <summary>
    /// Opens the help in the available language nearest to the one asked for.
    /// </summary>
    /// <returns><c>true</c> if the help was opened; <c>false</c> if there is no such language or help file, or opening failed.</returns>
    public bool LaunchHelp(CultureInfo culture)
    {
      CultureInfo available = cultureInfoHelper.FindAvailableCulture(culture);
      if (null == available)
      {
        Logger.Warn("No help language available", culture);
        return false;
      }

      string installationFolder = Path.GetDirectoryName(solutionExplorer[(int)appId].InstallationPath);
      string helpFile = Path.Combine(installationFolder, appName + "." + available.Name + ".chm");
      if (!File.Exists(helpFile))
      {
        Logger.WarnFormat("Help file {0} not found", helpFile);
        return false;
      }

      try
      {
        using (Process.Start(new ProcessStartInfo(helpFile) { UseShellExecute = true }))
        {
        }
      }
      catch (Win32Exception ex)
      {
        Logger.Warn("Opening help failed", ex);
        return false;
      }

      return true;
    }
  }
}
