/*
 * Event data holding one flag that says whether the network is available.
 */
using System;

namespace ToolBox.Core
{
    public class NetworkStatusChangedArgs : EventArgs
    {
        bool _IsAvailable = false;
        public NetworkStatusChangedArgs(bool isAvailable)
        {
            this._IsAvailable = isAvailable;
        }

        public bool IsAvailable { get { return _IsAvailable; } }
    }
}
