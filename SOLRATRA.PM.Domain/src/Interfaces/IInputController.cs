/*
 * Reports how many seconds have passed since the last user input.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IInputController {
    int getSecondsSinceLastUserInput();
  }
}
