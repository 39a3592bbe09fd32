/*
 * Stops a running copy of the app on the device with the mldb terminate command, so that it can be
 * reinstalled and launched. It does nothing unless ctx.AutoRunPlayer is set, and a failed
 * terminate is logged as an error without stopping the build.
 */
using System.Diagnostics;
using System.Linq;
using UnityEditor.Lumin.PostProcessor;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Utils = UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	class TerminateExistingInstance : BasicTask
	{
		SDK _SDK;

		public override void Execute(PostProcessorContext ctx)
		{
			if (!ctx.AutoRunPlayer) return;

			_SDK = ctx.SDK;

			// Issue a termination command to allow re-launching app after install
			// on devices that are still running a previous version.
			ProcessStartInfo mldbCommand;
			// Uses the lowercased ctx.PackageName, the name the package is installed and launched under.
			mldbCommand = CreateMLDBCommand("terminate", ctx.PackageName);

			try
			{
				// The empty error text and the true flag are passed to Command.Run unchanged, and
				// any CommandInvokationFailure is caught below.
				Utils.Command.Run(mldbCommand, null, "", true);
			}
			catch (Utils.CommandInvokationFailure e)
			{
				Debug.LogError("Error terminating existing instance: " + e.Message);
			}
		}

		public override string Name
		{
			get
			{
				return "Terminating Existing Instance";
			}
		}

		/// <summary>
		/// Uses the same quoting as RunBuildTask: each argument is quoted, inner quotes are
		/// escaped, and null becomes an empty quoted string.
		/// </summary>
		private ProcessStartInfo CreateMLDBCommand(params string[] arguments)
		{
			ProcessStartInfo mldbCommand = new ProcessStartInfo();
			mldbCommand.CreateNoWindow = true;
			mldbCommand.FileName = _SDK.Mldb.Path;
			mldbCommand.Arguments = string.Join(" ", arguments.Select(a => string.Format("\"{0}\"", (a ?? "").Replace("\"", "\\\""))).ToArray());
            return mldbCommand;
		}
	}
}
