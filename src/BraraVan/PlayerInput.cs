using UnityEngine;

namespace BraraVan
{
    /// <summary>
    /// The player's controller. While enabled it keeps the player camera on smoothCam and the cursor
    /// locked; while not, the cursor is free for clicking buttons with the mouse.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        public Transform smoothCam;

        public void Enable(bool enable)
        {
            enabled = enable;
            Cursor.lockState = enable ? CursorLockMode.Locked : CursorLockMode.None;
        }

        private void Update()
        {
            var cam = Main.Inst.CamPlayer.transform;
            cam.position = smoothCam.position;
            cam.rotation = smoothCam.rotation;
        }
    }
}
