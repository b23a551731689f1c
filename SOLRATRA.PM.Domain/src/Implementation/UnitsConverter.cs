/*
 * Converts integer values between Minutes and Seconds through a replaceable static instance:
 * getUnits names the counterpart unit and getRate gives the factor.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation {
  public class UnitsConverter : IUnitsConverter {

    private readonly Dictionary<string, string> units;
    private readonly Dictionary<string, double> rates;

    public static IUnitsConverter Instance {
      get => instance;
      set => instance = value;
    }

    //
    // By now the converter will always assume the new unit of measurement
    //
    private UnitsConverter() {
      units = new Dictionary<string, string>();
      rates = new Dictionary<string, double>();

      var minutes = "Minutes";
      var seconds = "Seconds";

      // Rates are keyed by the target unit: converting into Seconds multiplies by 60, and
      // converting into Minutes multiplies by 1/60.
      units.Add(minutes, seconds);
      rates.Add(seconds, 60.0);

      units.Add(seconds, minutes);
      rates.Add(minutes, 1 / 60.0);
    }

    public static string GetUnits(string unit) => instance.getUnits(unit);

    /// <summary>
    /// An unknown unit maps to itself, and getRate gives 1.0 for it, so conversion leaves the value
    /// unchanged.
    /// </summary>
    public string getUnits(string unit) {
      if (!units.ContainsKey(unit))
        return unit;

      return units[unit];
    }

    public double getRate(string unit) {
      if (! rates.ContainsKey(unit))
        return 1.0;

      return rates[unit];
    }

    public static int ConvertTo(string unit, int value) => instance.convertTo(unit, value);

    /// <summary>
    /// The double product is truncated toward zero: 90 converted into Minutes gives 1.5, which is
    /// returned as 1.
    /// </summary>
    public int convertTo(string unit, int value) => (int)(value * getRate(unit));

    public static uint ConvertTo(string unit, uint value) => instance.convertTo(unit, value);

    public uint convertTo(string unit, uint value) => (uint)(value * getRate(unit));

    /// <summary>
    /// Every static helper goes through this field, which the Instance setter can replace.
    /// </summary>
    private static IUnitsConverter instance = new UnitsConverter();

  }
}
