// Stand-in for the game's player controller: crouching, hover tips and placing items.
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        /// <summary>Crouches, or stands up when nothing of the room is right above.</summary>
        public void Crouch(bool crouch)
        {
            if (crouch || !Physics.Raycast(new Ray(transform.position, Vector3.up), out _, 2.5f, playersManager.collidersAndRoomMask, QueryTriggerInteraction.Ignore))
                isCrouching = crouch;
        }

        /// <summary>The tip and trigger of what the camera looks at within reach; none for nothing or an object on layer 30.</summary>
        public void SetHoverTipAndCurrentInteractTrigger()
        {
            if (Physics.Raycast(new Ray(gameplayCamera.transform.position, gameplayCamera.transform.forward), out hit, 3f, -1) && hit.collider.gameObject.layer != 30)
            {
                hoveringOverTrigger = hit.collider.GetComponent<InteractTrigger>();
                cursorTip = hit.collider.name;
            }
            else
            {
                hoveringOverTrigger = null;
                cursorTip = "";
            }
        }

        public void PlaceGrabbableObject(Transform parentObject, Vector3 positionOffset, GrabbableObject placeObject)
        {
            placeObject.transform.SetParent(parentObject, false);
            placeObject.transform.localPosition = positionOffset;
        }
    }
}
