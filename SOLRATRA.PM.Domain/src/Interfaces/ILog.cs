/*
 * Minimal log sink that writes one message string per call.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface ILog {
    void write(string msg);
  }
}
