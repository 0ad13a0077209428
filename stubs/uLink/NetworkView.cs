// Stand-in for uLink: the scripts' network base class and the network view on an object.
using UnityEngine;

namespace uLink {
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
        public NetworkView networkView { get { return GetComponent<uLinkNetworkView>(); } }
    }

    public class NetworkViewBase : UnityEngine.MonoBehaviour {
        internal int viewID;
        internal NetworkPlayer owner;

        public void SetManualViewID(int id) { viewID = id; }
    }

    public class NetworkView : NetworkViewBase {
        // Runs the named method of the scripts on the object with the same view id, on each target peer.
        public void RPC(string name, RPCMode mode, params object[] args) { Network.SendRPC(this, name, mode, null, args); }
        public void RPC(string name, NetworkPlayer target, params object[] args) { Network.SendRPC(this, name, null, target, args); }
    }
}

public class uLinkNetworkView : uLink.NetworkView {
    public Component observed;
}
