/*
 * Turns the Lumin application identifier into the package name by trimming and lowercasing it,
 * stores it in ctx.PackageName, and rejects the default identifier.
 */
using System;

using UnityEditor.Lumin.Utils;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	class VerifyPackageName : BasicTask
	{
		private const string kDefaultAppIdError = 
			"\nCannot create a package with the default Bundle Identifer." +
			"\nPlease change the Bundle Identifier in Player Settings and try again";

		private const string kUppercaseAppIdWarning =
			"\nBundle Identifier must be all lowercase. {0}" +
			"\nPlease correct the Bundle Identifier in the Player Settings to avoid this warning in the future.";

		public override void Execute(PostProcessorContext ctx)
		{
			var bundleId = PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Lumin).Trim();
            var lowerId = bundleId.ToLower();

			// For example, " Com.Foo.App" is trimmed to "Com.Foo.App", which differs from
			// "com.foo.app", so a warning names it and the lowercase form is used.
			if (bundleId != lowerId)
			{
				Debug.LogWarning(string.Format(kUppercaseAppIdWarning.Trim(), bundleId));
			}

			// Set before the default check, so ctx.PackageName holds the value even when the
			// exception below is thrown.
			ctx.PackageName = lowerId;

			// The comparison runs after lowercasing, so the default identifier is rejected in any
			// casing.
			if (lowerId == "com.company.productname")
			{
				throw new Exception(kDefaultAppIdError.Trim());
			}
		}

		public override string Name
		{
			get
			{
				return "Validating Package Name";
			}
		}
	}
}
