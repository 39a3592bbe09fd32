/*
 * Runs an external process to completion and returns its captured output. Run packs its arguments
 * into a Context, and RunInternal starts the process, calls the optional callback while polling
 * for exit, and then checks the exit code. It returns all stdout lines followed by all stderr
 * lines.
 */
using System;
using System.Diagnostics;
using System.Text;

using UnityEditor.Utils;

using PSI = System.Diagnostics.ProcessStartInfo;

namespace UnityEditor.Lumin.Utils {
  internal class Command {
    public delegate void WaitingForProcessToExit (Program program);

    protected class Context {
      public bool AllowFailure { get; set; }
      public WaitingForProcessToExit Callback { get; set; }
      public PSI PSI { get; set; }
      public string ErrorMsg { get; set; }
    }

    protected static string RunInternal (Context ctx) {
      var program = new Program(ctx.PSI);
      try {
        program.Start();

        // The do-while calls the callback once before the first wait and again after every 100 ms
        // that the process is still running.
        do {
          if (ctx.Callback != null) ctx.Callback(program);
        } while (!program.WaitForExit(100));

        // The exception is thrown before any output is collected, so on failure the output is
        // reachable only through the exception's Program.
        if (program.ExitCode != 0 && !ctx.AllowFailure) {
          throw new CommandInvokationFailure(ctx.ErrorMsg, program);
        }

        // Output is grouped, not interleaved: all stdout lines come first, then all stderr lines,
        // each one ending in Environment.NewLine.
        StringBuilder stdErrAndOut = new StringBuilder("");
        foreach (var line in program.GetStandardOutput()) {
          stdErrAndOut.Append(line + Environment.NewLine);
        }

        foreach (var line in program.GetErrorOutput()) {
          stdErrAndOut.Append(line + Environment.NewLine);
        }
        return stdErrAndOut.ToString();
      } finally {
        // Disposal runs on every path, including exceptions thrown by the callback or by the
        // exit-code check.
        program.Dispose();
      }
    }

    public static string Run (PSI psi, WaitingForProcessToExit waitingForProcessToExit, string errorMsg, bool allowFailure = false) {
      return RunInternal(new Context() { AllowFailure = allowFailure, PSI = psi, Callback = waitingForProcessToExit, ErrorMsg = errorMsg });
    }
  }
}
