/*
 * String-based path helpers that convert between the system separator and forward slashes, strip a
 * directory prefix, chain Path.Combine, and check or create directories.
 */
using System.IO;

namespace UnityEditor.Lumin.Utils {
  internal static class PathHelper {
    public static bool Exists(string path) {
      return File.Exists(path) || Directory.Exists(path);
    }
    public static string TrimPathPrefix (string path, string prefix) {
      path = ToSystemPath(path);
      prefix = ToSystemPath(prefix);

      // The trailing separator makes the prefix match whole directory names. For example, path
      // "/p/Assets/x.so" with prefix "/p/Assets" strips "/p/Assets/" and returns "x.so". The last
      // occurrence is used, and a path without the prefix is returned unchanged apart from its
      // separators.
      if (!prefix.EndsWith(Path.DirectorySeparatorChar.ToString())) prefix = string.Concat(prefix, Path.DirectorySeparatorChar.ToString());

      int index = path.LastIndexOf(prefix);
      path = index == -1 ? path : path.Remove(0, index + prefix.Length);

      return ToPortablePath(path);
    }

    public static string ToPortablePath (string path) {
      return path.Replace(Path.DirectorySeparatorChar.ToString(), @"/");
    }

    public static string ToSystemPath (string path) {
      return path.Replace(@"/", Path.DirectorySeparatorChar.ToString());
    }

    public static string Combine (params string[] parts) {
      // Starting from "" makes the first part the result as it stands; a later rooted part
      // discards earlier ones, as Path.Combine does.
      var result = "";
      foreach(var part in parts) {
        result = Path.Combine(result, part);
      }
      return result;
    }

    public static void EnsureDirectoryExists (string path) {
      path = PathHelper.ToSystemPath(path);
      // A file already sitting at the path is reported as an IOException rather than left for
      // CreateDirectory to reject.
      if (File.Exists(path)) throw new IOException("Path exists, and is a file.");
      if (Directory.Exists(path)) return;
      Directory.CreateDirectory(path);
    }
  }
}
