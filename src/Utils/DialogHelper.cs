/*
 * Shows editor dialogs only outside batch mode. Fatal always ends by throwing a UnityException.
 * Prompt returns the user's choice, or in batch mode logs the suppressed text and returns
 * batchModeResult.
 */
using UnityEngine;
using UnityEditorInternal;

namespace UnityEditor.Lumin.Utils {
  internal static class DialogHelper {
    private static readonly string kPromptLogTemplate = "Suppressed Dialog:\n\n[{0}]\n{1}\n\nCannot display dialogs while in batchmode.";
    /// <summary>
    /// The leading space lets this be appended directly to the end of another message.
    /// </summary>
    public static readonly string ConsoleMessage = " See the Console for details.";

    public static bool ShouldShowDialog { get { return !InternalEditorUtility.inBatchMode; } }

    // Opt not to display a dialog and throw an exception instead.
    public static void Fatal  (string title, string message, System.Exception inner = null) {
      if (ShouldShowDialog) {
        EditorUtility.DisplayDialog(title, message, @"Ok");
      }
      // The throw happens whether or not a dialog was shown, so code after a Fatal call never
      // runs. The message is formatted as "[title] message".
      throw new UnityException(string.Format("[{0}] {1}", title, message), inner);
    }

    public static bool Prompt (string title, string message, string ok, string cancel = "", bool batchModeResult = false) {
      if (ShouldShowDialog) {
        return EditorUtility.DisplayDialog(title, message, ok, cancel);
      } else {
        Debug.Log(string.Format(kPromptLogTemplate, title, message));
        // With the default of false, unattended builds follow the cancel path unless the caller
        // opts in.
        return batchModeResult;
      }
    }
  }
}
