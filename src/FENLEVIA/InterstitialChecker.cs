/*
 * Declares a class with an empty constructor and no state or behavior.
 */
using FENLEVIA.Util;

namespace FENLEVIA
{
  public class InterstitialChecker {
    public InterstitialChecker() {
    }
  }
}
