/*
 * Watches the given computer until its running program has set a non-zero color in all eight
 * corner cells of the cube from 1 to 16 on each axis. It then activates and deactivates the listed
 * objects and disables itself, so it succeeds only once.
 */
using UnityEngine;

namespace BraraVan
{
    public class SpecialCheck_B : MonoBehaviour
    {
        [SerializeField] private Computer computer;
        [SerializeField] private GameObject[] activateObject;
        [SerializeField] private GameObject[] deactivateObject;

        private string oldT;

        private void Update()
        {
            // Checked every frame while the computer runs; color 0 is an empty cell.
            if (computer.running &&
                computer.GetColor(1, 1, 1) != 0 &&
                computer.GetColor(16, 1, 1) != 0 &&
                computer.GetColor(1, 16, 1) != 0 &&
                computer.GetColor(1, 1, 16) != 0 &&
                computer.GetColor(16, 1, 16) != 0 &&
                computer.GetColor(16, 16, 1) != 0 &&
                computer.GetColor(1, 16, 16) != 0 &&
                computer.GetColor(16, 16, 16) != 0)
            {
                Debug.Log("COMPUTER SOLVED");
                for (int j = 0; j < activateObject.Length; j++)
                {
                    activateObject[j].SetActive(true);
                }
                for (int j = 0; j < deactivateObject.Length; j++)
                {
                    deactivateObject[j].SetActive(false);
                }
                enabled = false;
            }
        }
    }
}
