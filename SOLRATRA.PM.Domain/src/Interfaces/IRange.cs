/*
 * A setting with a numeric Min, Max and Inc and a units label.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IRange : ISetting {

    string Units { get; set; }

    int Min { get; }
    uint Max { get; }
    int Inc { get; }

  }
}
