// Stand-in for the game's player controller: crouching, hover tips and placing items.
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        public void Crouch(bool crouch) { }

        public void SetHoverTipAndCurrentInteractTrigger() { }

        public void PlaceGrabbableObject(Transform parentObject, Vector3 positionOffset, GrabbableObject placeObject) { }
    }
}
