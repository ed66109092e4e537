// Stand-in for the game's items.
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public string[] toolTips = new string[0];
    public bool meshesEnabled = true;

    public void SetControlTipsForItem() => HUDManager.Instance.controlTips = toolTips;

    /// <summary>
    /// Only sets a flag in this stub; the game's item turns its mesh renderers on or off.
    /// </summary>
    public void EnableItemMeshes(bool enable) => meshesEnabled = enable;
}

public class ScanNodeProperties : MonoBehaviour { }
