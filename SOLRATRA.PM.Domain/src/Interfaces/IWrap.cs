namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// An object that wraps another and exposes it.
  /// </summary>
  public interface IWrap<T> {
    T Core { get; }
  }
}
