// Stand-in for the maker's solution explorer (SolutionExplorerCLI), which knows which of the maker's
// applications are installed, and for EllemexSXS, which knows the product families. It reads both
// from a plain XML installation file whose path the environment variable ELLEMEX_INSTALLATION_FILE
// gives:
//   <installation>
//     <family generation="2017" productLine="MediaHome" mui="true" language="de" />
//     <application id="1" productLine="MediaHome" version="11.0" path="C:\Ellemex\MediaHome.exe"
//                  language="de-DE" languages="de-DE en-US" />
//   </installation>
using System;
using System.Linq;
using System.Xml.Linq;

namespace SolutionExplorerCLI
{
  /// <summary>
  /// Thrown when the installation data cannot be read.
  /// </summary>
  public class SEGenericException : Exception
  {
    public SEGenericException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  /// <summary>
  /// The installation file that the setting names.
  /// </summary>
  internal static class InstallationFile
  {
    public const string Setting = "ELLEMEX_INSTALLATION_FILE";

    public static XElement Load()
    {
      string path = Environment.GetEnvironmentVariable(Setting);
      try
      {
        return XDocument.Load(path).Root;
      }
      catch (Exception ex)
      {
        throw new SEGenericException("Cannot read the installation file `" + path + "'", ex);
      }
    }
  }

  public static class SEFactory
  {
    public static SolutionExplorer CreateSolutionExplorerInstance(int appId)
    {
      return new SolutionExplorer(InstallationFile.Load());
    }
  }

  /// <summary>
  /// The maker's applications installed on this machine.
  /// </summary>
  public class SolutionExplorer
  {
    private readonly XElement installation;

    internal SolutionExplorer(XElement installation)
    {
      this.installation = installation;
    }

    public bool IsInstalledApp(int appId)
    {
      return null != Find(appId);
    }

    public int[] EnumerateInstalledAppIDs()
    {
      return installation.Elements("application").Select(app => (int)app.Attribute("id")).ToArray();
    }

    /// <summary>
    /// The installation of an application; null when it is not installed.
    /// </summary>
    public ApplicationInstallationInfo this[int appId]
    {
      get
      {
        XElement app = Find(appId);
        return null == app ? null : new ApplicationInstallationInfo(app);
      }
    }

    private XElement Find(int appId)
    {
      return installation.Elements("application").FirstOrDefault(app => (int)app.Attribute("id") == appId);
    }
  }

  /// <summary>
  /// The installation of one application.
  /// </summary>
  public class ApplicationInstallationInfo
  {
    private readonly XElement app;

    internal ApplicationInstallationInfo(XElement app)
    {
      this.app = app;
    }

    public string AppProductLine
    {
      get { return (string)app.Attribute("productLine"); }
    }

    public string AppVersion
    {
      get { return (string)app.Attribute("version"); }
    }

    /// <summary>
    /// The path of the application's executable.
    /// </summary>
    public string InstallationPath
    {
      get { return (string)app.Attribute("path"); }
    }

    public string[] GetAppInstalledLanguages()
    {
      return ((string)app.Attribute("languages") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public string GetAppCurrentLanguage()
    {
      return (string)app.Attribute("language");
    }
  }

  /// <summary>
  /// The product families: whether a family switches its language with the MUI, and its language.
  /// </summary>
  public static class EllemexSXS
  {
    public static bool IsMUIEnabled(string generation, string productLine)
    {
      XElement family = FindFamily(generation, productLine);
      return null != family && true == (bool?)family.Attribute("mui");
    }

    /// <summary>
    /// The family's language; null when the family is not installed.
    /// </summary>
    public static string GetFamilyLanguage(string generation, string productLine)
    {
      XElement family = FindFamily(generation, productLine);
      return null == family ? null : (string)family.Attribute("language");
    }

    private static XElement FindFamily(string generation, string productLine)
    {
      return InstallationFile.Load().Elements("family").FirstOrDefault(
        family => (string)family.Attribute("generation") == generation && (string)family.Attribute("productLine") == productLine);
    }
  }
}
