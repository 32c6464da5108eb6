/*
 * Watches a TextMeshPro text for a score. When the text changes and contains checkText, the first
 * token after it, split by String.spaceSplitter, is parsed as an integer. A value strictly greater
 * than highscore activates and deactivates the listed objects and disables this component.
 * Example: with the defaults, "score: 12 lives" gives 12, which beats 10, while "score: 10" does
 * not.
 */
using BraraVan.Base.Helpers;
using TMPro;
using UnityEngine;

namespace BraraVan
{
    public class SpecialCheck_A : MonoBehaviour
    {
        [SerializeField] private TextMeshPro checkTMP;
        [SerializeField] private int highscore = 10;
        [SerializeField] private string checkText = "score:";
        [SerializeField] private GameObject[] activateObject;
        [SerializeField] private GameObject[] deactivateObject;

        private string oldT;

        private void Update()
        {
            var t = checkTMP.text;
            if(oldT != t)
            {
                if(t.Contains(checkText))
                {
                    int i = t.IndexOf(checkText) + checkText.Length;
                    // TrimStart removes the space after checkText, so the number is the first
                    // token.
                    var temp = t.Substring(i).TrimStart().Split(String.spaceSplitter);
                    if (temp.Length > 0)
                    {
                        t = temp[0];
                    }
                    else
                    {
                        return;
                    }
                    // A token that is not a whole number leaves everything unchanged.
                    if (int.TryParse(t, out int parse))
                    {
                        if (parse > highscore)
                        {
                            Debug.Log("HIGHSCORE SOLVED");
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
            oldT = t;
        }
    }
}
