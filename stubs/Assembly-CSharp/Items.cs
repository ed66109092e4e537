// Stand-in for the game's items.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class GrabbableObject : NetworkBehaviour
{
    public void SetControlTipsForItem() { }

    public void EnableItemMeshes(bool enable) { }
}

public class ScanNodeProperties : MonoBehaviour { }
