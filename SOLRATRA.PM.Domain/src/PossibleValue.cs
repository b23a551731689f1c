namespace SOLRATRA.PM.Domain {
  /// <summary>
  /// One value a discrete setting can take: the index stored for it and its name.
  /// </summary>
  public class PossibleValue {
    public int Index { get; }
    public string Name { get; set; }

    public PossibleValue(int index, string name) {
      Index = index;
      Name = name;
    }
  }
}
