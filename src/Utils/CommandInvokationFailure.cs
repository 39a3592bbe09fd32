/*
 * Thrown when an external command exits with an error. It keeps the command line and the output
 * of the program that failed; HighLevelMessage is the short text meant for a dialog.
 */
using System;
using System.Collections.Generic;

using UnityEditor.Utils;

namespace UnityEditor.Lumin.Utils {
  internal class CommandInvokationFailure : Exception {
    public readonly string HighLevelMessage;
    public readonly string Command;
    public readonly string Args;
    public readonly IEnumerable<string> StdOut;
    public readonly IEnumerable<string> StdErr;

    public CommandInvokationFailure (string errorMsg, Program program)
      : base(string.Format("{0}\n{1} {2}\nexit code {3}\n{4}", errorMsg, program.StartInfo.FileName, program.StartInfo.Arguments, program.ExitCode,
                           string.Join(Environment.NewLine, program.GetErrorOutput()))) {
      HighLevelMessage = string.Format("{0} ({1} {2})", errorMsg, program.StartInfo.FileName, program.StartInfo.Arguments);
      Command = program.StartInfo.FileName;
      Args = program.StartInfo.Arguments;
      StdOut = program.GetStandardOutput();
      StdErr = program.GetErrorOutput();
    }
  }
}
