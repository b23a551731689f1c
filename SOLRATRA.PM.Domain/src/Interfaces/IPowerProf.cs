/*
 * Mirrors the Windows power management API by name: schemes, subgroups and settings are identified
 * by GUIDs, and their values by integer indexes. UacAPI reads and writes AC value indexes through
 * it to test whether a write takes effect.
 */
using System;

namespace SOLRATRA.PM.Domain.Interfaces
{
  public interface IPowerProf
  {
    /// <summary>
    /// Returns the SYSTEM_POWER_CAPABILITIES struct declared in Windows.cs, with its packed 76-byte
    /// layout.
    /// </summary>
    SYSTEM_POWER_CAPABILITIES GetPwrCapabilities();

    Guid PowerGetActiveScheme();

    /// <summary>
    /// Each overload adds one more GUID of context, first the scheme and then the subgroup, to
    /// narrow what the index counts over.
    /// </summary>
    Guid PowerEnumerate(int index);
    Guid PowerEnumerate(int index, Guid scheme);
    Guid PowerEnumerate(int index, Guid scheme, Guid subGroup);

    /// <summary>
    /// Name and description reads take one, two or three GUIDs to address a scheme, a subgroup
    /// within it, or a setting within that subgroup.
    /// </summary>
    string PowerReadFriendlyName           (Guid scheme);
    string PowerReadFriendlyName           (Guid scheme, Guid subGroup);
    string PowerReadFriendlyName           (Guid scheme, Guid subGroup, Guid setting);
    string PowerReadDescription            (Guid scheme);
    string PowerReadDescription            (Guid scheme, Guid subGroup);
    string PowerReadDescription            (Guid scheme, Guid subGroup, Guid setting);

    bool isPwrHibernateAllowed();
    bool sleepButtonPresent();

    /// <summary>
    /// Setting metadata takes only the subgroup and setting GUIDs, with no scheme.
    /// </summary>
    bool isHiddenSetting                  (Guid subGroup, Guid setting);
    bool isRangePowerSetting              (Guid subGroup, Guid setting);
    string PowerReadValueUnitsSpecifier    (Guid subGroup, Guid setting);

    /// <summary>
    /// Value and default reads need the scheme, subgroup and setting, and AC and DC are read
    /// through separate calls.
    /// </summary>
    int PowerReadACValueIndex              (Guid scheme, Guid subGroup, Guid setting);
    int PowerReadDCValueIndex              (Guid scheme, Guid subGroup, Guid setting);
    int PowerReadDCDefaultIndex            (Guid scheme, Guid subGroup, Guid setting);
    int PowerReadACDefaultIndex            (Guid scheme, Guid subGroup, Guid setting);

    void PowerWriteACValueIndex            (Guid scheme, Guid subGroup, Guid setting, int value);
    void PowerWriteDCValueIndex            (Guid scheme, Guid subGroup, Guid setting, int value);

    Guid PowerDuplicateScheme              (Guid source);

    void PowerWriteFriendlyName            (Guid scheme, string name);
    void PowerDeleteScheme                (Guid scheme);
    void PowerSetActiveScheme              (Guid scheme);

    /// <summary>
    /// The minimum and increment are int but the maximum is uint, the same split IRange uses for
    /// Min, Inc and Max.
    /// </summary>
    int PowerReadValueMin                  (Guid subGroup, Guid setting);
    uint PowerReadValueMax                 (Guid subGroup, Guid setting);
    int PowerReadValueInc                  (Guid subGroup, Guid setting);
    /// <summary>
    /// Possible-value names are addressed by an integer index under a subgroup and a setting.
    /// </summary>
    string PowerReadPossibleFriendlyName   (int index, Guid subGroup, Guid setting);

    void PowerRestoreDefaultPowerSchemes  ();
    void PowerRestoreIndividualDefaultPowerScheme(Guid scheme);

    /// <summary>
    /// The remaining members write setting definitions, names, attributes and defaults rather than
    /// a scheme's current values.
    /// </summary>
    void PowerCreateSetting               (Guid subGroup, Guid setting);
    void PowerWriteFriendlyName            (Guid scheme, Guid subGroup, string name);
    void PowerWriteFriendlyName            (Guid scheme, Guid subGroup, Guid setting, string name);
    void PowerWriteDescription             (Guid scheme, Guid subGroup, string name);
    void PowerWriteDescription             (Guid scheme, Guid subGroup, Guid setting, string name);
    void PowerWriteSettingAttributes       (Guid subGroup, Guid setting, int attrs);
    void PowerWriteACDefaultIndex          (Guid scheme, Guid subGroup, Guid setting, int index);
    void PowerWriteDCDefaultIndex          (Guid scheme, Guid subGroup, Guid setting, int index);
    void PowerWriteValueIncrement          (Guid subGroup, Guid setting, int inc);
    void PowerWriteValueMin                (Guid subGroup, Guid setting, int min);
    void PowerWriteValueMax                (Guid subGroup, Guid setting, uint max);
    void PowerWriteValueUnitsSpecifier     (Guid subGroup, Guid setting, string units);

    void PowerCreatePossibleSetting        (int index, Guid subGroup, Guid setting);
    void PowerWritePossibleFriendlyName    (int index, Guid subGroup, Guid setting, string name);
    void PowerWritePossibleValue           (int index, Guid subGroup, Guid setting);
  }

}
