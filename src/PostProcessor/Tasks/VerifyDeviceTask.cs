/*
 * Checks, before deploying, that mldb sees a device and that a "ps" command succeeds on it. Either
 * failure asks the user whether to continue. Continuing clears ctx.AutoRunPlayer, so the later
 * terminate and run tasks skip their device work; aborting throws and stops the build. The task
 * does nothing when auto-run is off.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.PostProcessor;
using UnityEngine;
using Utils = UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	class VerifyDeviceTask : BasicTask
	{
		SDK _SDK;

		public override void Execute(PostProcessorContext ctx)
		{
			if (ctx.AutoRunPlayer)
			{
				_SDK = ctx.SDK;

				// Verify device is connected
				ProcessStartInfo mldbCommand = CreateMLDBCommand("devices");
				var devicesOutput = Utils.Command.Run(mldbCommand, null, "Error testing available devices");

				// Uses the same count as RunBuildTask: matches of "device" minus one, so a single
				// match means no device.
				var connectedDevices = Regex.Matches(devicesOutput, "device").Count - 1;
				if (connectedDevices < 1)
				{
					PresentBuildAbortOption(ctx, "Unable to verify a device is connected for auto-run.", cancelAutoRun: true);
				}
				else
				{
					// Verify device is awake
					mldbCommand = CreateMLDBCommand("ps");
					try
					{
						// Only success matters here; the output is ignored, and the message of a
						// failure becomes the dialog detail.
						Utils.Command.Run(mldbCommand, null, "Error testing oobe status");
					}
					catch (Utils.CommandInvokationFailure e)
					{
						PresentBuildAbortOption(ctx, e.Message, cancelAutoRun: true);
					}
				}
			}
		}

		public override string Name
		{
			get
			{
				return "Verifying Connected Device";
			}
		}

		private ProcessStartInfo CreateMLDBCommand(params string[] arguments)
		{
			ProcessStartInfo mldbCommand = new ProcessStartInfo();
			mldbCommand.CreateNoWindow = true;
			mldbCommand.FileName = _SDK.Mldb.Path;
			mldbCommand.Arguments = string.Join(" ", arguments.Select(a => string.Format("\"{0}\"", (a ?? "").Replace("\"", "\\\""))).ToArray());
            return mldbCommand;
		}

		/// <summary>
		/// Builds "&lt;detail&gt;  Would you like to continue the build without deploying?" when
		/// cancelAutoRun is true, or a message ending in "?" otherwise. A false result from the
		/// prompt throws.
		/// </summary>
		private void PresentBuildAbortOption(PostProcessorContext ctx, string detail, bool cancelAutoRun = true)
		{
			string message = detail + "  Would you like to continue the build" + (cancelAutoRun ? " without deploying?" : "?");
			if (!Utils.DialogHelper.Prompt("Device Status", message, "Continue Build", "Abort Build", false))
			{
				throw new System.Exception("Aborting build and run procedure.");
			}

			if (cancelAutoRun)
			{
				ctx.AutoRunPlayer = false;
			}
		}
	}
}
