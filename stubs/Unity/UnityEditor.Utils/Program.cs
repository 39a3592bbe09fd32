// Stand-in for the editor's API: a real process with redirected output, and path joining.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEditor.Utils
{
    public class Program : IDisposable
    {
        private readonly Process m_Process = new Process();
        private readonly List<string> m_Output = new List<string>();
        private readonly List<string> m_Error = new List<string>();

        public Program(ProcessStartInfo si)
        {
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            m_Process.StartInfo = si;
            m_Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Output) m_Output.Add(e.Data); };
            m_Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (m_Error) m_Error.Add(e.Data); };
        }

        public ProcessStartInfo StartInfo { get { return m_Process.StartInfo; } }

        public int ExitCode { get { return m_Process.ExitCode; } }

        public void Start()
        {
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
        }

        /// <summary>Once the process has exited, waits for its output to be read to the end.</summary>
        public bool WaitForExit(int milliseconds)
        {
            if (!m_Process.WaitForExit(milliseconds)) return false;
            m_Process.WaitForExit();
            return true;
        }

        public string[] GetStandardOutput() { lock (m_Output) return m_Output.ToArray(); }
        public string[] GetErrorOutput() { lock (m_Error) return m_Error.ToArray(); }

        public void Dispose() { m_Process.Dispose(); }
    }

    public static class Paths
    {
        public static string Combine(params string[] components) { return components.Aggregate(Path.Combine); }
    }
}
