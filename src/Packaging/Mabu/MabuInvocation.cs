/*
 * Builds and runs the packaging tool's command line for one post-processor task. The nested
 * Context wraps a PostProcessorContext and derives paths from it. GetArguments yields the tool's
 * flags in a fixed order, and ToPSI joins them into a ProcessStartInfo that points at the SDK's
 * Mabu executable. Run passes that to Utils.Command.Run with an error message naming the task, so
 * a non-zero exit code surfaces as an exception.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEditor.Lumin.PostProcessor;

using PSI = System.Diagnostics.ProcessStartInfo;

namespace UnityEditor.Lumin.Packaging.Mabu {
  internal class MabuInvocation {

    #region Context

    private Context _Context;
    private IPostProcessorTask _Task;

    private MabuInvocation (IPostProcessorTask task, Context context) {
      _Context = context;
      _Task = task;
    }

    internal MabuInvocation (IPostProcessorTask task, PostProcessorContext ctx) : this(task, Context.Get(ctx)){ }

    internal class Context : IMabuContext {
      private PostProcessorContext _Ctx;
      //==========================
      // IMabuContext
      //==========================
      public SDK SDK { get { return _Ctx.SDK; } }
      public string PackageFile { get { return _Ctx.PackageFile; } }
      /// <summary>
      /// Resolves under the project root and the Mabu staging folder. For example, root "/proj"
      /// with staging "Staging/mabu" gives "/proj/Staging/mabu/.out".
      /// </summary>
      public string OutDir { get { return System.IO.Path.Combine(System.IO.Path.Combine(_Ctx.FullyQualifiedProjectRoot, _Ctx.MabuStaging), ".out"); } }
      public string CertPath { get { return _Ctx.MabuCertificates; } }
      //==========================

      // Mabu specific
      public string ManifestFile { get { return System.IO.Path.Combine(System.IO.Path.Combine(_Ctx.FullyQualifiedProjectRoot, _Ctx.StagingArea), "manifest.xml"); } }

      private Context (PostProcessorContext ctx) {
        _Ctx = ctx;
      }

      internal static Context Get (PostProcessorContext ctx) {
        return new Context(ctx);
      }

      /// <summary>
      /// Paths are wrapped in quotes so that spaces inside them survive the plain space join in
      /// ToPSI. Signing is chosen from PlayerSettings.Lumin.signPackage alone. The SDK path is
      /// passed last as an MLSDK variable assignment.
      /// </summary>
      internal IEnumerable<string> GetArguments () {
        yield return string.Format("-t {0}", Target);
        yield return string.Format("\"{0}\"", PackageFile);
        yield return string.Format("-o \"{0}\"", OutDir);
        yield return string.Format("-m \"{0}\"", ManifestFile);
        yield return "-v";
        if (PlayerSettings.Lumin.signPackage) {
          yield return string.Format("-s \"{0}\"", CertPath);
        } else {
          yield return "--allow-unsigned";
        }
        yield return string.Format("MLSDK=\"{0}\"", SDK.Path);
      }

      /// <summary>
      /// A debuggable package builds the "device" target, and every other package builds
      /// "release_device".
      /// </summary>
      public string Target { get { return _Ctx.DebuggablePackage ? "device" : "release_device"; } }

      public PSI ToPSI () {
        var result = new PSI();
        result.CreateNoWindow = true;
        result.FileName = SDK.Mabu.Path;
        result.Arguments = string.Join(" ", GetArguments().ToArray());
        return result;
      }
    }
    #endregion

    public string Run (Utils.Command.WaitingForProcessToExit cb) {
      // allowFailure is false, so a non-zero exit throws CommandInvokationFailure carrying this
      // message; otherwise the combined stdout and stderr text is returned.
      return Utils.Command.Run(_Context.ToPSI(), cb, string.Format("{0}: Error running Mabu.", _Task.Name), false);
    }
  }
}
