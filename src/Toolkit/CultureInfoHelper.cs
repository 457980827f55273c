using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ellemex.Framework.Toolkit
{
  /// <summary>
  /// Finds the cultures an application can use: those installed with it that a filter, such as the
  /// license, allows.
  /// </summary>
  public class CultureInfoHelper
  {
    private readonly List<CultureInfo> installedCultures;
    private readonly Func<CultureInfo, bool> isAllowed;

    /// <summary>
    /// The filter is only called by the lookups, never here, since the license's filter throws until
    /// the license is initialized.
    /// </summary>
    /// <param name="installedLanguages">names of the installed cultures</param>
    /// <param name="isAllowed">the filter</param>
    public CultureInfoHelper(IEnumerable<string> installedLanguages, Func<CultureInfo, bool> isAllowed)
    {
      this.installedCultures = installedLanguages.Select(name => new CultureInfo(name)).ToList();
      this.isAllowed = isAllowed;
    }

    /// <summary>
    /// Returns the installed culture equal to the one asked for, else an installed culture of the same
    /// neutral language, that the filter allows; null when there is none.
    /// </summary>
    public CultureInfo FindAvailableCulture(CultureInfo culture)
    {
      return installedCultures.FirstOrDefault(ci => ci.Equals(culture) && isAllowed(ci))
        ?? installedCultures.FirstOrDefault(ci => ci.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName
                                                  && isAllowed(ci));
    }

    /// <summary>
    /// Does the same for a culture name; a name that is no culture gives null.
    /// </summary>
    public CultureInfo FindAvailableCulture(string culture)
    {
      CultureInfo asked;
      try
      {
        asked = new CultureInfo(culture);
      }
      catch (ArgumentException)
      {
        return null;
      }

      return FindAvailableCulture(asked);
    }
  }
}
