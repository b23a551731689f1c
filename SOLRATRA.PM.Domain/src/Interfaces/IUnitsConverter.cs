namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IUnitsConverter {
    /// <summary>
    /// The unit shown in place of the given one, and the values converted to it.
    /// </summary>
    string getUnits(string unit);
    int convertTo(string unit, int value);
    uint convertTo(string unit, uint value);
  }
}
