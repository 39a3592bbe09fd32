/*
 * One step of the Lumin post-build pipeline as PostProcessRunner sees it: a name, the work done
 * against the shared context, and the progress it reports while working.
 */
using System;

namespace UnityEditor.Lumin.PostProcessor
{
    public interface IPostProcessorTask
    {
        string Name
        {
            get;
        }

        void Execute( PostProcessorContext ctx );

        event Action< IPostProcessorTask, ProgressUpdate > OnProgress;
    }

    public class ProgressUpdate
    {
        public string Message;

        public float PercentComplete;
    }
}
