// Stand-in for the game's HUD.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }
    public bool increaseHelmetCondensation;

    private void Awake() => Instance = this;

    public void ClearControlTips() { }

    /// <summary>Rain on the visor: condensation builds up on the helmet.</summary>
    public void HelmetCondensationDrops() => increaseHelmetCondensation = true;
}
