/*
 * Abstracts sleeping for a given number of milliseconds.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IDelay {
    void sleep(long miliseconds);
  }
}
