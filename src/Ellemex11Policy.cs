using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Wpf;
using Ellemex.License;
using NOSProductRegistrationLib;
using NOSUsageStatisticsLib;
using SolutionExplorerCLI;
using Ellemex.Framework.Policy;
using System.Xaml;
using System.Linq;

namespace Ellemex.Framework.Policy
{
  /// <summary>
  /// Policy Concept: all licensing and communication with legacy solution services is performed here
  /// </summary>
  public class Ellemex11Policy
  {
    private IApplicationLicense applicationLicense;
    private IEllemexApplication ellemexApplication;
    private string productLine;
    private string appName;
    private string appFullName;
    private string productName;
    private string appVersion;
    private Branding branding;
    private ApplicationFlavour flavour;
    private SolutionExplorer sExplorer;
    private ApplicationInstallationInfo appInstInfo;
    private CultureInfoHelper cultureInfoHelper;
    private ComAutoPtr<INOSMarketingCollectApplicationInfo> usageCollector;
    private HelpLauncher helpLauncher;
    private bool isInitialized;
    private readonly object usage;
    private readonly Parameters parameters;
    private readonly ILicensedApplication licensedApplication;

    public Ellemex11Policy(ILicensedApplication licensedApplication)
      : this(licensedApplication, new Parameters())
    {
    }

    public class Parameters
    {
      /// <summary>
      /// Specifies whether products released prior to NL11 are supposed to work with this policy.
      /// </summary>
      public bool EnableOldGenerationProducts = false;
      /// <summary>
      /// Specifies whether EULA check should be disalbed (shouldn't be used in production code).
      /// </summary>
      public bool DisableEulaCheck = false;
      /// <summary>
      /// Specifies whether the product registration dialog is offered on startup.
      /// </summary>
      public bool UseProductRegistration = true;
      /// <summary>
      /// Specifies whether usage statistics are collected.
      /// </summary>
      public bool UseUsageStatistics = true;
    }

    /// <summary>
    /// Create a Policy object bound to an application
    /// </summary>
    public Ellemex11Policy(ILicensedApplication licensedApplication, Parameters parameters)
    {
      this.licensedApplication = licensedApplication;
      this.usage = new object();

      this.parameters = parameters;
    }

    /// <summary>
    /// Destructor; ensures the policy object was uninitialized before being destructed
    /// </summary>
    ~Ellemex11Policy()
    {
      // Throwing from a finalizer runs on the finalizer thread and can end the process, so every
      // successful Initialize must be matched by Uninitialize before the object becomes
      // unreachable; Uninitialize clears applicationLicense, which is what keeps this check quiet.
      if (isInitialized && null != applicationLicense)
      {
        throw new FrameworkException("License Uninitialize() not called");
      }
    }

    /// <summary>
    /// Initializes the license.
    /// </summary>
    /// <returns><c>true</c> if the licenses obtains content that allows the application to run; otherwise <c>false</c>.</returns>
    public bool Initialize()
    {
      // All license state is guarded by the private usage object rather than by this, so outside
      // code that locks the policy instance cannot deadlock against it.
      lock (this.usage)
      {
        // Initialize is one-shot: a second call throws even after Uninitialize, because
        // Uninitialize never resets isInitialized.
        if (isInitialized)
        {
          throw new FrameworkException("Double license initialization");
        }

        try
        {
          // The old-generation switch is global and must be set before CheckAndInitLicense, since
          // the license check is what decides whether older products are accepted.
          Global.EnableOldGenProducts(parameters.EnableOldGenerationProducts);
          if (parameters.DisableEulaCheck)
          {
            // Skipping the EULA needs the explicit overload, which also requires the license
            // version; the single-argument overload always shows the EULA.
            long normalVersion = Global.GetEllemexLicenseVersion();
            applicationLicense =
              Global.CheckAndInitLicense(licensedApplication.AppId, normalVersion, null,
                                         CheckAndInitLicense_Flag.CHAINITLIC_SKIP_SHOW_EULA);

          }
          else
          {
            applicationLicense = Global.CheckAndInitLicense(licensedApplication.AppId);
          }

          // if there is a license, obtain a Ellemex Application interface as well
          if (null != applicationLicense)
          {
            // The application adapter is created only once a license exists; every later call
            // through WithLocalEllemexApplication depends on it being non-null.
            ellemexApplication = new CEllemexApplicationAdapter();
          }
        }
        catch (Exception ex)
        {
          // On any failure both COM-backed objects are released and nulled, so that a failed
          // Initialize leaves nothing for the finalizer check or for Uninitialize to find.
          if (null != applicationLicense)
          {
            ((IDisposable)applicationLicense).Dispose();
            applicationLicense = null;
          }

          if (null != ellemexApplication)
          {
            ((IDisposable)ellemexApplication).Dispose();
            ellemexApplication = null;
          }

          throw new FrameworkException("License initialization failed", ex);
        }

        // A null result without an exception is treated as a failure too; isInitialized stays
        // false, so CheckLicenseCreated keeps rejecting callers.
        if (null == applicationLicense)
        {
          throw new FrameworkException("License initialization failed: CheckAndInitLicense returned null");
        }

        // retrieve information from the license
        ReadLicenseValues();

        // obtain installation information from solution explorer
        try
        {
          // The solution explorer is only accepted into sExplorer after the installed check
          // passes, so a half-valid explorer is never stored.
          SolutionExplorer solutionExplorer = SEFactory.CreateSolutionExplorerInstance((int)licensedApplication.AppId);
          if (null == solutionExplorer)
          {
            throw new FrameworkException("Creating solution explorer failed");
          }

          // Logging the full list of installed IDs helps tell an unregistered installation apart
          // from a wrong AppId.
          if (!solutionExplorer.IsInstalledApp((int)licensedApplication.AppId))
          {
            // just in case, put the list of the applications, installed according to SE
            int[] installedAppIds = solutionExplorer.EnumerateInstalledAppIDs();
            // When the explorer cannot enumerate, a placeholder text is logged instead of an empty
            // list, so the two cases stay distinguishable in the log.
            string installedAppsString = installedAppIds != null ? string.Join(",", Array.ConvertAll(installedAppIds, Convert.ToString)) : "<cannot get list from SE>";
            Logger.ErrorFormat("Current app ID {0} is not installed according to SE, installed are: {1}", (int)licensedApplication.AppId, installedAppsString);
            throw new FrameworkException("Application with ID `" + (int)licensedApplication.AppId + "' is declared not installed by Solution Explorer");
          }

          sExplorer = solutionExplorer;
          appInstInfo = sExplorer[(int)licensedApplication.AppId];

          productLine = appInstInfo.AppProductLine;
          appVersion = appInstInfo.AppVersion;

          // IsLanguageAllowed is passed as a callback, so culture lookups are filtered by the
          // license; it locks usage and calls CheckLicenseCreated, which needs isInitialized to be
          // true first.
          cultureInfoHelper = new CultureInfoHelper(appInstInfo.GetAppInstalledLanguages(), IsLanguageAllowed);
        }
        catch (SEGenericException ex)
        {
          // Blanking these keeps getters from returning values of a partly read installation; the
          // license itself stays alive and must still be released by Uninitialize.
          productLine = "";
          appVersion = "";
          throw new FrameworkException("Solution Explorer initialization failed", ex);
        }

        // Set only after license and installation data are read, so getters guarded by
        // CheckLicenseCreated never see half-filled state.
        isInitialized = true;

        // appName comes from ReadLicenseValues; the help launcher is built here only when it is
        // known, otherwise StartupHandler builds it later.
        if (appName != null) // This is needed status was saved before Initialize. Only then everythign is initialized
        {
          helpLauncher = new HelpLauncher(licensedApplication.AppId, appName, cultureInfoHelper,
                                          sExplorer);
        }

        // Startup and Exit are hooked last, so their handlers only ever run against a fully
        // initialized policy.
        this.licensedApplication.Startup += this.StartupHandler;
        this.licensedApplication.Exit += this.ExitHandler;

        return true;
      }
    }

    /// <summary>
    /// The empty delegate means Changed always has a subscriber, so raising it never needs a null
    /// check.
    /// </summary>
    public event EventHandler Changed = delegate { }; // eliminates the need to use "null" checks on the event

    /// <summary>
    /// auxiliary method: reads values from the license, returns true if any of them changed
    /// basically only meant to be invoked once during initialization, then volatile values will be read on demand
    /// </summary>
    private void ReadLicenseValues()
    {
      // ReadLicenseValues runs twice, in Initialize and again after OnAppStart in StartupHandler;
      // Changed fires only when that second read differs from the first.
      bool valueChanged = false;

      // Strings
      this.AssignWithCheck<string>(ref this.appFullName, applicationLicense.GetApplicationName(), ref valueChanged);
      // The branding-aware name is the one the help launcher uses; appFullName is the plain name
      // that is published as a resource.
      this.AssignWithCheck<string>(ref this.appName,     applicationLicense.GetApplicationNameEx(GetApplicationNameEx_Flag.GET_LAN_BRAND), ref valueChanged);
      this.AssignWithCheck<string>(ref this.productName, applicationLicense.GetProductName(), ref valueChanged);

      // enums
      EnumBrandingId eBrandingID;
      EnumSubBrandId eSubbrandID;
      applicationLicense.GetBranding(out eBrandingID, out eSubbrandID);
        // Unknown branding ids fall back to Branding.None and unknown sub-brands to Full, so a
        // newer license never stops startup here.
        bool isKnownBranding = Ellemex11Policy.brandingMap.ContainsKey(eBrandingID);
        if (!isKnownBranding)
            Logger.ErrorFormat("Unknown branding `{0}', using default", eBrandingID);

        this.AssignValueWithCheck<Branding>(ref this.branding, (isKnownBranding ? Ellemex11Policy.brandingMap[eBrandingID] : Branding.None), ref valueChanged);
    
        bool isKnownFlavour = Ellemex11Policy.flavourMap.ContainsKey(eSubbrandID);
        if (!isKnownFlavour)
            Logger.ErrorFormat("Unknown subbranding `{0}', using default application flavour", eSubbrandID);

        this.AssignValueWithCheck<ApplicationFlavour>(ref this.flavour, (isKnownFlavour ? Ellemex11Policy.flavourMap[eSubbrandID] : ApplicationFlavour.Full), ref valueChanged);

      // changes if any
      if (true == valueChanged)
      {
        this.Changed(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// (auxiliary) assigns a value to a field while checking if there were a difference; set result to true if there is a difference
    /// </summary>
    private void AssignValueWithCheck<T>(ref T AssignTarget, T AssignSource, ref bool result) where T : struct
    {
      // Uses Equals on the boxed value, which compares enums by value; result is only ever set to
      // true, so callers can collect changes across several fields.
      if (true == AssignSource.Equals(AssignTarget))
      {
        // no changes - do nothing
        return;
      }

      AssignTarget = AssignSource;
      result = true;
    }

    /// <summary>
    /// (auxiliary) assigns a value to a field while checking if there were a difference; set result to true if there is a difference
    /// </summary>
    private void AssignWithCheck<T>(ref T AssignTarget, T AssignSource, ref bool result) where T : class
    {
      // Null-safe comparison: null to null is no change, and null versus a value either way counts
      // as a change.
      if (null == AssignSource && null != AssignTarget || null != AssignSource && false == AssignSource.Equals(AssignTarget))
      {
        result = true;
        AssignTarget = AssignSource;
      }
    }

    /// <summary>
    /// Uninitializes the license and releases all managed resources.
    /// </summary>
    /// <returns><c>true</c> if the uninitialization succeeds; otherwise <c>false</c>.</returns>
    public bool Uninitialize()
    {
      lock (this.usage)
      {
        // Usage statistics are released first, then the installation info, the application adapter
        // and last the license they depend on.
        try
        {
          // Usage statistics object could be null in the case where usage statistics were disabled
          if (null != usageCollector)
          {
            usageCollector.Dispose();
            usageCollector = null;
          }
            
          // auxiliary interfaces destroyed in the end
          appInstInfo = null;
          sExplorer = null;
            
          // then Ellemex Application
          ((IDisposable)ellemexApplication).Dispose();
          ellemexApplication = null;

          // then License
          ((IDisposable)applicationLicense).Dispose();
          applicationLicense = null;

        }
        catch (Exception ex)
        {
          throw new FrameworkException("License uninitialization failed", ex);
        }

        return true;
      }
    }

    #region File relocations
    /// <summary>
    /// Makes a local copy of Ellemex Application interface under lock and ensures it's not null.
    /// If it is, the method throws a FrameworkException. Exceptions raised by the action are traced and rethrown.
    /// </summary>
    /// <param name="Do">an action to be performed with Ellemex Application interface</param>
    private void WithLocalEllemexApplication(Action<IEllemexApplication> Do)
    {
      IEllemexApplication localEllemexApplication;
      // Only the field read is locked; the action runs outside the lock so that license callbacks,
      // which may show UI, cannot block other threads waiting on usage.
      lock (usage) localEllemexApplication = ellemexApplication;

      if (null == localEllemexApplication)
      {
        throw new FrameworkException("License destroyed prematurely");
      }

      try
      {
            Do(localEllemexApplication);
      }
      catch(Exception Ex)
      {
        // Exceptions from the action are traced and passed on, so the license's refusals thrown
        // inside these delegates reach the caller.
        Trace.TraceInformation (Ex.ToString());
        throw;
      }
    }
    #endregion

    /// <summary>
    /// Order of preference: the MUI UI culture, then the language stored by the solution explorer,
    /// then the family language of the product line; null only when none is installed.
    /// </summary>
    public CultureInfo GetStartupCulture()
    {
      CultureInfo ci;

      // Check whether mui is possible for this generation and product line
      if (EllemexSXS.IsMUIEnabled(GetGeneration(), GetProductLine()))
      {
        // Ask the UI culture first as it is set by the MUI
        ci = FindAvailableCulture(CultureInfo.CurrentUICulture);
        if (ci != null)
        {
          return ci;
        }
        
        // Ask for the language from Solution Explorer. MachineUpdate might have changed this.
        try
        {
          // GetLanguage can throw FrameworkException once the installation info is gone; that only
          // skips this step and falls through to the family language.
          ci = FindAvailableCulture(GetLanguage());
          if (ci != null)
          {
            return ci;
          }
        }
        catch (FrameworkException)
        {
          // Hmm, seems verify language didn't succeed
          // nevermind, keep going
        }
      }

      // Look for the neutral language of the culture derived by the real flavor
      ci = FindAvailableCulture(EllemexSXS.GetFamilyLanguage(GetGeneration(), GetProductLine()));
      if (ci != null)
      {
        return ci;
      }

      return null;
    }

    /// <summary>
    /// Handler for the start-up event from the application.
    /// </summary>
    private void StartupHandler(object sender, StartupEventArgs args)
    {
      // Do this first, since this can't fail and we need the culture for some license related code
      CultureInfo ci = GetStartupCulture();

      WithLocalEllemexApplication(delegate(IEllemexApplication localEllemexApplication)
                               {
                                 OnAppStart_Status status;
                                 try
                                 {
                                   // OnAppStart must run before the license values are read again
                                   // and before any resource is published, since it can change
                                   // what the license reports.
                                   status = localEllemexApplication.OnAppStart(licensedApplication.AppId,
                                       EllemexApplicationFlags.NAPPF_START_UI,
                                       LicenseInitFlags.LICINIT_EENTIRE, IntPtr.Zero, ci);
                                 }
                                 catch (System.ArgumentOutOfRangeException ex)
                                 {
                                   Logger.Error("Application's language is not supported by license", ex); // $FRCANDIDATE
                                   throw new FrameworkException("Application's language is not supported", ex);
                                 }
                                 catch (FatalErrorException ex)
                                 {
                                   Logger.Error("Unexpected error in license communication", ex); // $FRCANDIDATE
                                   throw new ImmediateExitException("Unexpected error in license communication", ex);
                                 }

                                 switch (status)
                                 {
                                   case OnAppStart_Status.ONAPP_RESULT_DONT_PROCEED:
                                     throw new ImmediateExitException("License doesn't allow application to start");

                                   // The license is set up not to ask the user for a language, so
                                   // this answer is reported as unsupported.
                                   case OnAppStart_Status.ONAPP_RESULT_USER_CHOOSE_LANG:
                                     Logger.Warn("License doesn't allow the language", ci); // $FRCANDIDATE
                                     Logger.Error("This cannot happen (switched off in the license)"); // $FRCANDIDATE
                                     throw new FrameworkException("Unsupported license response");

                                   case OnAppStart_Status.ONAPP_RESULT_USE_LANGUAGE:
                                     // Nothing more to do
                                     break;

                                   default:
                                     throw new FrameworkException("Unknown license response");
                                 }
                               });

      // Rereading after OnAppStart picks up values the license changed while starting, and raises
      // Changed when they differ.
      ReadLicenseValues();

      // Covers the case where appName was still null during Initialize.
      if (appName != null && helpLauncher == null)
      { // This is needed if StaticSplashScreen was used
        helpLauncher = new HelpLauncher(licensedApplication.AppId, appName, cultureInfoHelper,
                                        sExplorer);
      }

      StoreLicenseResourcesInApplicationResources(ci);
      StoreUIResourcesInApplicationResources();

      if (parameters.UseProductRegistration)
      {
        LoadProductRegistration();
      }
      if (parameters.UseUsageStatistics)
      {
        InitUsageStatistics();
      }

      // Window handlers are hooked only after a successful start, and ExitHandler unhooks them
      // again.
      licensedApplication.FirstWindowShow += this.FirstWindowShowHandler;
      licensedApplication.LastWindowClose += this.LastWindowCloseHandler;
    }

    /// <summary>
    /// Loads product registration information
    /// </summary>
    [Conditional("NOS_ENABLED")]
    static private void LoadProductRegistration()
    {
      try
      {
        using (ComAutoPtr<INOSMarketingRegistration> productReg = new ComAutoPtr<INOSMarketingRegistration>(new NOSMarketingRegistrationClass()))
        {
          if (productReg.Pointer.ShouldDialogBeShown())
          {
            // An all-zero remotable handle passes no activation context to the registration
            // dialog.
            _RemotableHandle activationContext = new _RemotableHandle();
            activationContext.fContext = 0;
            activationContext.u.hInproc = 0;
            activationContext.u.hRemote = 0;
            productReg.Pointer.ShowDialog(ref activationContext);
          }
        }
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Logger.Error("Product registration communication failed", ex); // $FRCANDIDATE
      }
    }

    /// <summary>
    /// Initializes usage statistics collection
    /// </summary>
    [Conditional("NOS_ENABLED")]
    private void InitUsageStatistics()
    {
      try
      {
        usageCollector = new ComAutoPtr<INOSMarketingCollectApplicationInfo>(new NOSMarketingCollectApplicationInfoClass());
        usageCollector.Pointer.ApplicationWasStarted((uint)licensedApplication.AppId);
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Logger.Error("Usage collector communication failed", ex); // $FRCANDIDATE
        // A failed start notification drops the collector so that ExitHandler skips the close
        // notification.
        if (null != usageCollector)
        {
          usageCollector.Dispose();
          usageCollector = null;
        }
      }
    }

    /// <summary>
    /// Notifies usage statistics of application exit
    /// </summary>
    [Conditional("NOS_ENABLED")]
    private void DoneUsageStatistics()
    {
      try
      {
        usageCollector.Pointer.ApplicationWasClosed((uint)licensedApplication.AppId);
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Logger.Error("Usage collector communication failed", ex); // $FRCANDIDATE
      }
      finally
      {
        // The collector is released even when the close notification fails, so Uninitialize finds
        // nothing left to dispose.
        if (null != usageCollector)
        {
          usageCollector.Dispose();
          usageCollector = null;
        }
      }
    }

    /// <summary>
    /// Handler for the first-window-show event from the application.
    /// </summary>
    private void FirstWindowShowHandler(object sender, FirstWindowShowEventArgs e)
    {
      Window firstWindow = e.FirstWindow;

      bool response = true;
      WithLocalEllemexApplication(delegate(IEllemexApplication localEllemexApplication)
                               {
                                 IntPtr handle = new WindowInteropHelper(firstWindow).Handle;
                                 // NonBlocking.Invoke is used for the license callback, which
                                 // takes the native handle of the first window.
                                 response = NonBlocking.Invoke(delegate { return localEllemexApplication.OnShowMainWindow(handle); });
                               });

        // A false answer from the license ends the application; if the callback threw, that
        // exception has already reached the caller.
        if (false == response)
        {
            throw new ImmediateExitException("License doesn't allow application to continue");
        }
    }

    /// <summary>
    /// Handler for the last-window-close event from the application.
    /// </summary>
    private void LastWindowCloseHandler(object sender, LastWindowCloseEventArgs e)
    {
      Window lastWindow = e.LastWindow;
      WithLocalEllemexApplication(delegate(IEllemexApplication localEllemexApplication)
                               {
                                 IntPtr handle = new WindowInteropHelper(lastWindow).Handle;
                                 NonBlocking.Invoke(delegate { return localEllemexApplication.OnCloseMainWindow(handle); });
                               });
    }

    /// <summary>
    /// Handler for the application exiting
    /// </summary>
    private void ExitHandler(object sender, ExitEventArgs args)
    {
      // The null check matters even though DoneUsageStatistics is conditional, since its body
      // dereferences usageCollector.
      if (null != usageCollector)
      {
        // Notify usage statistics of application being closed
        DoneUsageStatistics();
      }

      // Unhook everything
      this.licensedApplication.LastWindowClose -= this.LastWindowCloseHandler;
      this.licensedApplication.FirstWindowShow -= this.FirstWindowShowHandler;

      // OnAppExit comes after the window handlers are removed, so no late window event reaches the
      // license after it was told of the exit.
      WithLocalEllemexApplication(delegate(IEllemexApplication localEllemexApplication)
                               {
                                 localEllemexApplication.OnAppExit();
                               });
    }

    private void StoreLicenseResourcesInApplicationResources(CultureInfo ci)
    {
      // These resource keys are read by the UI; CheckLicenseCreated in the getters makes this
      // throw when called before Initialize succeeded.
      this.licensedApplication.SetResource("Ellemex.Global.ApplicationId", GetApplicationId());
      this.licensedApplication.SetResource("Ellemex.Global.ProductLine", GetProductLine());
      this.licensedApplication.SetResource("Ellemex.Global.Generation", GetGeneration());
      this.licensedApplication.SetResource("Ellemex.Global.Version", GetApplicationVersion());
      this.licensedApplication.SetResource("Ellemex.Global.ProductName", GetProductName());
      this.licensedApplication.SetResource("Ellemex.Global.ApplicationName", GetApplicationName());
      this.licensedApplication.SetResource("Ellemex.Global.Copyright", GetCopyright(ci));
      this.licensedApplication.SetResource("Ellemex.Global.CompanyAddress", GetCompanyAddress(ci));
      this.licensedApplication.SetResource("Ellemex.Global.ApplicationDefinition", GetTrademarkDisclaimer(ci));
    }

    private void StoreUIResourcesInApplicationResources()
    {
      // These two application ids never receive a flavour geometry resource.
      EllemexApplicationId id = this.licensedApplication.AppId;
      
      // RageOne has a litte flag in the top-right corner of the splash screen and about box
      if ((id == EllemexApplicationId.NEROAPP_RAGEONE) || (id == EllemexApplicationId.NEROAPP_RAGEONEPRO))
      { return; }
 
      // Search for geometry specific for the current branding
      ResourceDictionary brandingRD = new ResourceDictionary { Source = new Uri("pack://application:,,,/MediaHome.Wpf;Component/Wpf/UI/Flavours.xaml", UriKind.Absolute) };
      object geometry = null;

      // Look up the geometry of the current flavour
      switch (GetFlavour())
      {
        case ApplicationFlavour.Essentials: geometry = brandingRD["EllemexEssentialsFlavourGeometry"]; break;
        case ApplicationFlavour.Trial: geometry = brandingRD["EllemexTrialFlavourGeometry"]; break;
        case ApplicationFlavour.Lite: geometry = brandingRD["EllemexLiteFlavourGeometry"]; break;
        // Full and Free get no geometry, so the resource is left unset and the UI shows no flavour
        // mark.
        case ApplicationFlavour.Full: break; // Do not return anything for full
        case ApplicationFlavour.Free: break;
      }

      if(geometry == null)
      {
        return;
      }

      this.licensedApplication.SetResource("Ellemex.Global.ApplicationFlavourGeometry", geometry);
    }

    public string GetApplicationId()
    {
      lock (this.usage)
      {
        CheckLicenseCreated();
        // Invariant culture keeps the published id free of locale-specific digit formatting.
        return ((int) this.licensedApplication.AppId).ToString(CultureInfo.InvariantCulture);
      }
    }

    public string GetProductLine()
    {
      lock (this.usage)
      {
        CheckLicenseCreated();
        return productLine;
      }
    }

    public string GetGeneration()
    {
      lock (this.usage)
      {
        CheckLicenseCreated();
        return "2017";
      }
    }

    public string GetApplicationVersion()
    {
      lock (this.usage)
      {
        CheckLicenseCreated();
        return appVersion;
      }
    }

    /// <summary>
    /// Returns without a lock or initialization check; it is null before Initialize.
    /// </summary>
    public string GetProductName()
    {
        return productName;
    }

    public string GetApplicationName() 
    {
        return appFullName;
    }

    public Branding GetBranding()
    {
      return branding;
    }

    public ApplicationFlavour GetFlavour()
    {
      return flavour;
    }

    public string GetCopyright(CultureInfo ci)
    {
      // Line breaks are flattened to spaces so the text fits single-line resources; the culture
      // argument is not used.
      return GetCompanyRelatedData(EllemexCompanyStringID.COMPSTR_COPYRIGHT_NOTICE).Replace("\n", " ");
    }

    public string GetCompanyAddress(CultureInfo ci)
    {
      return GetCompanyRelatedData(EllemexCompanyStringID.COMPSTR_BUSINESS_ADDRESS).Replace("\n", " ");
    }

    public string GetTrademarkDisclaimer(CultureInfo ci)
    {
      return GetCompanyRelatedData(EllemexCompanyStringID.COMPSTR_TRADEMARK_DISCLAIMER);
    }

    private string GetCompanyRelatedData(EllemexCompanyStringID id)
    {
      // A new adapter is created for each string, so nothing needs releasing in Uninitialize.
      ICompanyData companyData = new CCompanyDataAdapter();

      return companyData.GetCompanyRelatedString(id);
    }

    /// <summary>
    /// Retrieve the link for a specific id out of the license. 
    /// </summary>
    /// <param name="linkId">The weblink id.</param>
    /// <param name="ci">The culture info.</param>
    /// <returns></returns>
    public Uri GetLicenseWeblink(int linkId, CultureInfo ci)
    {
      try
      {
        IWebLink weblink = new CWebLinkAdapter((WebLinkId) linkId, ci);
        String URLString = null;
        try
        {
          // URLString is assigned inside the expression so the log below can show the text that
          // failed to parse.
          return new Uri((URLString = weblink.GetURL()));
        }
        catch (UriFormatException uriEx)
        {
          Logger.Error("String returned by CWebLinkAdapter.GetURL() is not an URI", URLString, uriEx); // $FRCANDIDATE
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Unexpected exception", ex); // $FRCANDIDATE
      }

      // Any failure gives null instead of an exception, so callers must handle a missing link.
      return null;
    }

    /// <summary>
    /// Launches help in specified language, returns true if the language existed and help actually opened
    /// </summary>
    /// <param name="startCulture">Culture info</param>
    /// <returns></returns>
    public bool LaunchHelp(System.Globalization.CultureInfo startCulture)
    {
      // Returns false rather than throwing while the help launcher has not yet been built.
      return null == helpLauncher ? false : helpLauncher.LaunchHelp(startCulture);
    }
    #region Methods that can forward on UI thread

    /// <summary>
    /// Checks languages
    /// </summary>
    /// <param name="culture">The culture info of the language to check.</param>
    /// <returns></returns>
    public bool IsLanguageAllowed(CultureInfo culture)
    {
      lock (usage)
      {
        CheckLicenseCreated();
        return applicationLicense.IsLanguageAllowed(culture);
      }
    }

    public CultureInfo FindAvailableCulture(CultureInfo culture)
    {
      lock (usage)
      {
        CheckLicenseCreated();
        return cultureInfoHelper.FindAvailableCulture(culture);
      }
    }

    public CultureInfo FindAvailableCulture(string culture)
    {
      lock (usage)
      {
        CheckLicenseCreated();
        return cultureInfoHelper.FindAvailableCulture(culture);
      }
    }

    /// <summary>
    /// returns the language (as chosen by the user) this application should start with
    /// </summary>
    /// <returns></returns>
    public CultureInfo GetLanguage()
    {
      lock (usage)
      {
        CheckLicenseCreated();
        if (null == appInstInfo)
        {
          throw new FrameworkException("License destroyed prematurely");
        }

        try
        {
          // An unrecognised language name from the solution explorer falls back to en-US.
          return new CultureInfo(appInstInfo.GetAppCurrentLanguage());
        }
        catch (ArgumentException)
        {
          return new CultureInfo("en-US");
        }
      }
    }

    /// <summary>
    /// Method to obtain an object from a Ellemex11Policy object; this methods should be avoided as, since it means
    /// the policy implementation doesn't export some functionality we need
    /// </summary>
    /// <param name="name">object name</param>
    /// <returns>requested object, if it exists; null otherwise</returns>
    public object GetUnderlyingObject(string name)
    {
      switch (name)
      {
        case "ApplicationLicense":
          return applicationLicense;
        case "EllemexApplication":
          return ellemexApplication;
        case "SolutionExplorer":
          return sExplorer;
        case "ApplicationInstallationInfo":
          return appInstInfo;
        case "UsageStatisticsCollector":
          // Returns the raw COM pointer, not the wrapper, so callers must not dispose it; the
          // wrapper stays owned here.
          return null != usageCollector ? usageCollector.Pointer : null;
        default:
          return null;
      }
    }
    #endregion Methods that can forward on UI thread

    #region Auxiliary methods / internals

    /// <summary>
    /// ensures the action passed is run on a thread associated with the dispatcher parameter passed
    /// if the current thread is already associated with the dispatcher, the action is run directly
    /// (as it is always performed, even the action itself is different)
    /// </summary>
    /// <param name="act"></param>
    /// <param name="d"></param>
    private static void EnsureThread(Action act, Dispatcher d)
    {
      // Runs inline on the dispatcher thread, which avoids a synchronous Invoke onto its own
      // thread.
      if (d.CheckAccess()) // this is UI thread
      {
        act();
      }
      else // invoke is enough here, there is no common case where any new information is returned
      {
        d.Invoke(act);
      }
    }

    /// <summary>
    /// auxiliary library: reuterns handle of the main window of the application, IntPtr(0) if there isn't one at the moment
    /// </summary>
    /// <returns>handle of the main window</returns>
    private static IntPtr GetMainWindowHandle()
    {
      // Stays zero when there is no application or main window, and the license then receives a
      // zero parent handle.
      IntPtr mainWindowHandle = IntPtr.Zero;

      Application app = Application.Current; // Even if a policy is run on a different thread than the app's, current app
      // object is still accessible
      if (null != app)
      {
        EnsureThread(delegate
        {
          Window wnd;
          if (null != (wnd = app.MainWindow))
          {
            mainWindowHandle = new WindowInteropHelper(wnd).Handle;
          }
        }, app.Dispatcher);
      }
        
      return mainWindowHandle;
    }

        /// <summary>
        /// Starts another Ellemex application.
        /// </summary>
        /// <param name="eAppID">Application ID.</param>
        /// <param name="arguments">Commandline arguments.</param>
        /// <returns></returns>
        public Boolean StartEllemexApplication(EllemexApplicationId eAppID, String arguments)
        {
            bool bAllowed = true;
            bool bInstalled = true;

            WithLocalEllemexApplication(delegate(IEllemexApplication localEllemexApplication)
            {
                // Throws inside the delegate; WithLocalEllemexApplication passes it on to the caller,
                // so no application is started without a license.
                CheckLicenseCreated();
                if (null == localEllemexApplication)
                {
                    throw new FrameworkException("License already destroyed");
                }

        IntPtr activeWindowHandle = GetMainWindowHandle();

        // Exceptions may be raised by the license (e.g. FatalErrorException - error contacting the license server)
        bInstalled = localEllemexApplication.CheckAndDisplayApplication(eAppID, activeWindowHandle, null, null, 0, ref bAllowed);
            });

            if (!bAllowed || !bInstalled) // For now, in either case, return false
            {
                if (!bAllowed)
                {
                    Logger.DebugFormat("Application with id {0} not allowed to run by license", eAppID); // $FRCANDIDATE
                }

                if (!bInstalled)
                {
                    Logger.DebugFormat("Application with id {0} not installed", eAppID); // $FRCANDIDATE
                }
                return false;
            }

            // see if application is installed(reported - license doesn't know about files on the disk) and discover the path
            String appPath;
            lock (usage)
            {
                if (null == sExplorer)
                {
                    throw new FrameworkException("License destroyed in process");
                }

                try
                {
                    // The license and the solution explorer can disagree; the solution explorer
                    // decides whether a launch is attempted.
                    if (!sExplorer.IsInstalledApp((int)eAppID))
                    {
                        Logger.WarnFormat("application with ID {0} is not installed according to solution explorer, although license reports it as installed", eAppID); // $FRCANDIDATE
                        return false;
                    }

                    ApplicationInstallationInfo appInfo = sExplorer[(int)eAppID];
                    if (appInfo == null)
                    {
                        string message = String.Format("couldn't obtain ApplicationInstallationInfo for app id {0} from solution explorer", eAppID);
                        Logger.Error(message); // $FRCANDIDATE
                        throw new FrameworkException(message);
                    }
                    appPath = appInfo.InstallationPath;
                }
                catch (SEGenericException ex)
                {
                    Logger.Error("Communication to solution explorer failed", ex); // $FRCANDIDATE
                    throw new FrameworkException("cannot obtain install path from solution explorer", ex);
                }
            }

        if (appPath == null)
        {
            string message = String.Format("Cannot determine application's path for ID {0}", eAppID);
            Logger.Error(message); // $FRCANDIDATE
            throw new FrameworkException(message);
        }

            // launch the process
            if (!File.Exists(appPath))
            {
                // Arguments are given in order id, path, so the format uses {1} for the path.
                Logger.ErrorFormat("File not found by path {1} (app ID {0})", eAppID, appPath); // $FRCANDIDATE
                return false;
            }

            Process appProcess = new Process();
            appProcess.StartInfo.FileName = appPath;
            // Shell execution lets the path be started the way the shell would open it.
            appProcess.StartInfo.UseShellExecute = true;
            if (arguments != null)
            {
                appProcess.StartInfo.Arguments = arguments;
            }
            try
            {
                appProcess.Start();
            }
            catch (Win32Exception ex)
            {
                Logger.Warn("Starting external application failed", ex); // $FRCANDIDATE
                return false;
            }

            return true;
        }



    /// <summary>
    /// checks whether license was created, throws a FrameworkException if it hasn't been. applicaionLicense must be lock()ed before use
    /// </summary>
    private void CheckLicenseCreated()
    {
      if (false == isInitialized)
      {
        throw new FrameworkException("License was not initialized");
      }

      if (null == applicationLicense)
      {
        throw new FrameworkException("License was not initialized successfully");
      }
    }

    #region static members

    /// <summary>
    /// brand identifiers mapping
    /// </summary>
    private static readonly Dictionary<EnumBrandingId, Branding> brandingMap =
      new Dictionary<EnumBrandingId, Branding>()
        {
          {EnumBrandingId.BRANDID_BACK_IT_UP_AND_BURN_SUITE, Branding.BackItUpAndBurnSuite},
          {EnumBrandingId.BRANDID_MULTIMEDIA_SUITE, Branding.MultimediaSuite},
          {EnumBrandingId.BRANDID_VISION_XTRA_SUITE, Branding.VisionXtraSuite},
          {EnumBrandingId.BRANDID_NEUTRAL_SUITE, Branding.NeutralSuite},
          {EnumBrandingId.BRANDID_NONE, Branding.None}
        };
    /// <summary>
    /// sub-brand identifiers mapping
    /// </summary>
    private static readonly Dictionary<EnumSubBrandId, ApplicationFlavour> flavourMap =
      new Dictionary<EnumSubBrandId, ApplicationFlavour>()
        {
          {EnumSubBrandId.SUBBRANDID_FULL, ApplicationFlavour.Full},
          {EnumSubBrandId.SUBBRANDID_LITE, ApplicationFlavour.Lite},
          {EnumSubBrandId.SUBBRANDID_ESSENTIALS, ApplicationFlavour.Essentials},
          {EnumSubBrandId.SUBBRANDID_TRIAL, ApplicationFlavour.Trial},
          {EnumSubBrandId.SUBBRANDID_REBATE, ApplicationFlavour.Full}
        };
    #endregion static members
    #endregion Auxiliary methods / internals
  }
}
