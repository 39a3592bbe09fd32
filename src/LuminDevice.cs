/*
 * Lumin device hook for the editor's IDevice interface, covering remote and player-connection
 * support; stopping player-connection support does nothing.
 */
using UnityEditor.Modules;
using System;

namespace UnityEditor.Lumin
{
    internal class LuminDevice : IDevice
    {
        public RemoteAddress StartRemoteSupport()
        {
            throw new NotImplementedException();
        }

        public void StopRemoteSupport()
        {
            throw new NotImplementedException();
        }

        public RemoteAddress StartPlayerConnectionSupport()
        {
            throw new NotImplementedException();
        }

        public void StopPlayerConnectionSupport()
        {
        }
    }
}
