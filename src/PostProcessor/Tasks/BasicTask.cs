/*
 * Base for post-build tasks: subclasses supply Name and Execute and report progress through the
 * OnProgress event that PostProcessRunner subscribes to.
 */
using System;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
/// <summary>
  /// Abstract, basic Task that describes what a task should
  /// look like for a Lumin  builder.
  /// </summary>
  internal abstract class  BasicTask : IPostProcessorTask
  {
    public event System.Action< IPostProcessorTask,
                                ProgressUpdate > OnProgress;

    public abstract string Name
    {
      get;
    }

    public abstract void Execute( PostProcessorContext ctx );

    protected void EmitProgressUpdate( string msg, float progress )
    {
      // With no subscriber, updates are silently dropped.
      if( null != OnProgress )
      {
        var update = new ProgressUpdate();

        update.Message          = msg;
        update.PercentComplete  = progress;

        OnProgress( this, update );
      }
    }
  }

}
