/*
 * Installs and launches the packaged app on a connected device through the mldb tool. An unsigned
 * build is stopped first with a prompt. All later steps run only while ctx.AutoRunPlayer is set,
 * which VerifyDeviceTask clears when the user continues without deploying. The steps run in a
 * fixed order: port forwarding, a device count from "mldb devices", install, then launch with
 * arguments built from the build settings. Only a launch failure is caught and turned into a
 * warning.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.PostProcessor;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Utils = UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	class RunBuildTask : BasicTask
	{
		string _InstallPackage;
		SDK _SDK;

		const string kDeployErrorMessage = 
			"Unable to deploy due to missing connection to device. Confirm that the device is 'On' and connected to the development machine.";

		const string kUnsignedPackageErrorMessage =
			"In order to Build and Run please provide a cert and check Sign Package option in the Build Settings";

		public override void Execute(PostProcessorContext ctx)
		{
			// When signing is off and the prompt returns true, the task returns before any mldb
			// call.
			if (PlayerSettings.Lumin.signPackage == false)
			{
				if (Utils.DialogHelper.Prompt("Signing Failure", kUnsignedPackageErrorMessage, "Ok", "", false))
				{
					return;
				}
			}

			// CreateMLDBCommand reads _SDK, so it is set before the first command is built.
			_InstallPackage = Utils.PathHelper.ToSystemPath(ctx.InstallPackageFile);
			_SDK = ctx.SDK;

			if (ctx.AutoRunPlayer)
			{
				// forward port
				ProcessStartInfo mldbCommand;
				// Forwards local TCP port 55000 to the same port on the device.
				string from = "tcp:55000";
				string to = "tcp:55000";
				mldbCommand = CreateMLDBCommand("forward", from, to);
				Utils.Command.Run(mldbCommand, null, "Error Setting Up Port Forwarding!");

				// ensure there is at least 1 connected device.
				mldbCommand = CreateMLDBCommand("devices");
				var devicesOutput = Utils.Command.Run(mldbCommand, null, "Error testing available devices");
				// Counts the occurrences of "device" in the output and subtracts one: two matches
				// mean one device, while one match or none mean no device.
				var connectedDevices = Regex.Matches(devicesOutput, "device").Count - 1;
				// With no device this only logs an error; the build does not fail here.
				if (connectedDevices < 1)
				{
					Debug.LogError(kDeployErrorMessage);
				}
				else
				{
					// Install package to device
					mldbCommand = CreateMLDBCommand("install", "-u", _InstallPackage);
					Utils.Command.Run(mldbCommand, null, "Error running MLDB install");

					// Launch app on device
					List<string> args = new List<string>();
					args.Add("launch");

					if (UserBuildSettings.isPackageDebuggable || ctx.ConnectWithProfiler)
					{
						args.Add("--auto-net-privs");
					}

					args.Add("-f");

					if (UserBuildSettings.launchWithDebugger)
					{
						args.Add("-d");
						args.Add("-p");
						args.Add(UserBuildSettings.debugPort.ToString());
					}

					args.Add(ctx.PackageName);

					try
					{
						mldbCommand = CreateMLDBCommand(args.ToArray());
						Utils.Command.Run(mldbCommand, null, "Error Launching Application!");
					}
					catch(Utils.CommandInvokationFailure failure)
					{
						var message = new StringBuilder();
						message.AppendLine("Failed to launch application via MLDB Launch!");
						message.AppendLine($"Launch failed with '{failure.Command} {failure.Args}'");
						message.AppendLine("mldb out:");
						foreach (var line in failure.StdOut)
						{
							message.AppendLine($"\t{line}");
						}
						message.AppendLine("mldb err:");
						foreach (var line in failure.StdErr)
						{
							message.AppendLine($"\t{line}");
						}
						Debug.LogWarning(message.ToString());
					}
				}
			}
		}

		public override string Name
		{
			get
			{
				return "Run Build";
			}
		}

		/// <summary>
		/// Wraps every argument in double quotes, escapes inner quotes with a backslash and turns
		/// null into an empty quoted string. For example, ("install", "-u", "C:/My Builds/app")
		/// becomes "install" "-u" "C:/My Builds/app", so a path containing spaces stays one
		/// argument.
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
