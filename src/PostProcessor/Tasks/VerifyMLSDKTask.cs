/*
 * Locates the SDK and stores it in ctx.SDK, which the later tasks read to find their tools. When
 * signing is on, it picks the certificate for mabu. It then requires the package.json of the
 * package named by kUnityXRPackageName to exist, and logs the SDK path.
 */
using UnityEditor.Lumin.Utils;
using System.IO;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class VerifyMLSDKTask : BasicTask
    {
        private const string kMissingPackageException = "Cannot locate the '{0}' package! Has it been installed?";
        private const string kSigningErrorMessage =
			"Package Signing requires a valid certificate." + "\n" +
			"Please set the path to your certificate in\n" +
			"Player Settings -> Lumin OS -> Publishing Settings." + "\n" +
			"\n\n";
		private const string kPackagePath = "Packages/{0}/package.json";
        private const string kUnityXRPackageName = "com.unity.xr.magicleap";

        public override void Execute(PostProcessorContext ctx)
		{
			var sdk = SDK.Find(prompt: true);

			ctx.SDK = sdk;

			if (PlayerSettings.Lumin.signPackage)
			{
				// The certificate is chosen in order: the one from Player Settings when it is
				// valid, otherwise the SDK's internal certificate when present; with neither, the
				// build stops with kSigningErrorMessage.
				if (BuildHelper.HasValidCertificate())
				{
					ctx.MabuCertificates = PlayerSettings.Lumin.certificatePath;
				}
				else if (sdk.HasInternal)
				{
					ctx.MabuCertificates = sdk.Internal.CertPath;
				}
				else
				{
					throw new System.Exception(kSigningErrorMessage);
				}
			}

            if(!File.Exists(resolvedPackagePath))
                throw new System.Exception(string.Format(kMissingPackageException, kUnityXRPackageName));

			UnityEngine.Debug.Log(string.Format("Lumin SDK Found at {0}", sdk.Path));
		}

		public override string Name
		{
			get
			{
				return "Verifing Lumin SDK";
			}
		}

		private string resolvedPackagePath
		{
			// The relative path is resolved against the current directory, giving
			// <dir>/Packages/<kUnityXRPackageName>/package.json.
			get { return Path.GetFullPath(string.Format(kPackagePath, kUnityXRPackageName));}
		}
    }
}
