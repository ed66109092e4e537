// Stand-in for the game's ship and its animated objects.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class ElevatorAnimationEvents : MonoBehaviour
{
    public void ElevatorFullyRunning() { }
}

public class AnimatedObjectTrigger : NetworkBehaviour { }
