// Stand-in for the editor's API: file operations and dialogs. Dialogs and progress bars print to
// standard output; dialogs with two buttons and the file panels read the answer from standard
// input.
using System;
using System.IO;

namespace UnityEditor
{
    /// <summary>
    /// Copies, moves and deletes files and folders directly through System.IO; a copy recurses into
    /// folders and overwrites any file already at the destination.
    /// </summary>
    public static class FileUtil
    {
        public static void CopyFileOrDirectory(string source, string dest)
        {
            if (Directory.Exists(source))
            {
                Directory.CreateDirectory(dest);
                foreach (var entry in Directory.EnumerateFileSystemEntries(source))
                    CopyFileOrDirectory(entry, Path.Combine(dest, Path.GetFileName(entry)));
            }
            else
            {
                File.Copy(source, dest, true);
            }
        }

        public static void MoveFileOrDirectory(string source, string dest)
        {
            if (Directory.Exists(source)) Directory.Move(source, dest);
            else File.Move(source, dest);
        }

        public static bool DeleteFileOrDirectory(string path)
        {
            if (Directory.Exists(path)) { Directory.Delete(path, true); return true; }
            if (File.Exists(path)) { File.Delete(path); return true; }
            return false;
        }

        public static void CreateOrCleanDirectory(string dir)
        {
            DeleteFileOrDirectory(dir);
            Directory.CreateDirectory(dir);
        }
    }

    public static class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok)
        {
            Console.WriteLine($"[Dialog] {title}: {message} [{ok}]");
            return true;
        }

        /// <summary>An empty answer takes the first button; the cancel text or "n" takes the second.</summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            Console.WriteLine($"[Dialog] {title}: {message} [{ok}] / [{cancel}]");
            var answer = (Console.In.ReadLine() ?? "").Trim();
            if (answer == "") return true;
            return !(answer.Equals(cancel, StringComparison.OrdinalIgnoreCase) || answer.Equals("n", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Always returns false, so a caller never sees a cancel, unlike Unity, where true means
        /// the user pressed Cancel.
        /// </summary>
        public static bool DisplayCancelableProgressBar(string title, string info, float progress)
        {
            Console.WriteLine($"[{progress * 100:0}%] {title}: {info}");
            return false;
        }

        public static string OpenFolderPanel(string title, string folder, string defaultName) { return ReadPath(title, folder); }
        public static string OpenFilePanel(string title, string directory, string extension) { return ReadPath(title, directory); }

        private static string ReadPath(string title, string start)
        {
            Console.Write($"{title} (from '{start}'): ");
            var path = (Console.In.ReadLine() ?? "").Trim();
            Console.WriteLine();
            return path;
        }
    }
}
