namespace Ellemex.Framework.Policy
{
  /// <summary>
  /// The suite an application is branded as, read from its license.
  /// </summary>
  public enum Branding
  {
    None,
    BackItUpAndBurnSuite,
    MultimediaSuite,
    VisionXtraSuite,
    NeutralSuite
  }

  /// <summary>
  /// The edition of an application, read from its license's sub-brand.
  /// </summary>
  public enum ApplicationFlavour
  {
    Full,
    Lite,
    Essentials,
    Trial,
    Free
  }
}
