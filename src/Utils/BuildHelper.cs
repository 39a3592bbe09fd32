/*
 * Reports which player build variations are installed and checks that a signing certificate pair
 * exists. GetInstalledVariations probes one directory per enum value under the Lumin playback
 * engine folder. HasValidCertificate falls back to the path in player settings and requires both
 * the .cert and the .privkey file beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEditor.Build.Reporting;

using UnityEngine;

namespace UnityEditor.Lumin.Utils {
  internal class ManifestBuildFailure : Exception {
    public ManifestBuildFailure (string message, Exception inner) : base(message, inner) { }
  }

  internal static class BuildHelper {
    /// <summary>
    /// For example, the Release variation gives "Variations/il2cpp/Release/arm64".
    /// </summary>
    private const string kVariationPath = "Variations/il2cpp/{0}/arm64";
    private const string kCertExtension = "cert";
    private const string kPrivateKeyExtension = "privkey";

    public static string GetVariationDirFor(LuminBuildVariation variation) {
      return string.Format(kVariationPath, variation.ToString());
    }

    public static IEnumerable<LuminBuildVariation> GetInstalledVariations () {
      var package = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.Lumin, BuildOptions.None);
      // Yields lazily in enum declaration order, and only for variations whose directory exists.
      foreach(var variation in (LuminBuildVariation[])Enum.GetValues(typeof(LuminBuildVariation))) {
        var path = PathHelper.Combine(package, GetVariationDirFor(variation));
        if (Directory.Exists(path)) { yield return variation; }
      }
    }

    // This method takes an optional certificate path.
    public static bool HasValidCertificate (string path = null) {
      // Only null falls back to the settings path; an empty string is checked as given and fails.
      return CheckCertificatePath(path == null ? PlayerSettings.Lumin.certificatePath : path);
    }

    private static bool CheckCertificatePath (string path) {
      // ChangeExtension replaces any existing extension, so "keys/dev", "keys/dev.cert" and
      // "keys/dev.privkey" each check the pair "keys/dev.cert" and "keys/dev.privkey".
      return !string.IsNullOrEmpty(path) &&
              PathHelper.Exists(Path.ChangeExtension(path, kCertExtension)) &&
              PathHelper.Exists(Path.ChangeExtension(path, kPrivateKeyExtension));
    }
  }
}
