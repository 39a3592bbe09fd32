/*
 * Tracks build progress as a step count out of a total and shows a cancelable progress bar. Call
 * Reset with the total before stepping. If the user presses cancel, Show throws
 * ProcessAbortedException carrying the title.
 */
namespace UnityEditor.Lumin.Utils {
  internal class ProcessAbortedException : System.Exception {
    public ProcessAbortedException(string message) : base(message) { }
  }

  internal class ProgressHelper {
    internal float currentBuildStep = 0.0f;
    internal float numBuildSteps = 0.0f;

    public void Reset (float numSteps) {
      currentBuildStep = 0.0f;
      numBuildSteps = numSteps;
    }

    public float Advance () {
      // The increment happens before the division: with 4 steps, the first call returns 0.25.
      return ++currentBuildStep / numBuildSteps;
    }

    public float Get () {
      return currentBuildStep / numBuildSteps;
    }

    public float LastValue () {
      // Gives the fraction before the latest step; after 2 of 4 steps it returns 0.25.
      return (currentBuildStep - 1) / numBuildSteps;
    }

    public void Show (string title, string message) {
      if (EditorUtility.DisplayCancelableProgressBar(title, message, Get())) throw new ProcessAbortedException(title);
    }

    public void Step (string title, string message) {
      Advance();
      Show(title, message);
    }
  }
}
