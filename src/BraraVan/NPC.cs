/*
 * Makes a character clickable in the world and builds its branching dialog from a tab-indented
 * text asset. Update highlights the character when the player is close and aiming at its collider,
 * and a click hands the first dialog node to Main, which passes it to its Dialog component.
 * EndDialog applies the results of a finished dialog: it resets the face texture and toggles
 * objects. It may also unlock the code window or store the win marker that Main reads at start.
 */
using BraraVan.Base.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BraraVan
{
    public class NPC : MonoBehaviour
    {
        [SerializeField] private Collider clickColl;
        [SerializeField] private TextAsset dialog;
        [SerializeField] private GameObject[] activateObjectAfterDialog;
        [SerializeField] private GameObject[] deactivateObjectAfterDialog;
        [SerializeField] private Renderer render;
        [SerializeField] private Texture[] textures;
        [SerializeField] private bool deactivateAtStart = true;
        [SerializeField] private bool activateCodeWindowAfterDialog;
        [SerializeField] private bool winAfterDialog;

        private Material normalMat, hoverMat;
        private DialogNode startDialog;

        /// <summary>
        /// Only tabs count as indentation; leading spaces are kept in the text.
        /// </summary>
        private static char[] tabTrimmer = { '\t' };

        private void Start()
        {
            // Private copies, so the highlight and face changes do not touch the shared material
            // asset.
            normalMat = new Material(render.sharedMaterial);
            hoverMat = new Material(normalMat);
            // The hover copy differs only in its _Emission value.
            hoverMat.SetFloat("_Emission", 0.4f);
            normalMat.mainTexture = hoverMat.mainTexture = textures[0];
            // The dialog is parsed before the optional deactivation at the end of Start.
            PrepareDialog();
            if (deactivateAtStart)
            {
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            bool canClick = false;
            var cam = Camera.main;
            if (cam == null) { return; }
            if (Main.Inst.Player.enabled)
            {
                // Only checked within 3 units of the camera. The ray reaches 5 units, sees only
                // colliders on the NPCClick layer, and must hit this NPC's own collider.
                if((cam.transform.position - transform.position).sqrMagnitude < 3 * 3)
                {
                    Ray ray;
                    // With a locked cursor the player aims with the screen centre, otherwise with
                    // the mouse pointer.
                    if (Cursor.lockState == CursorLockMode.Locked)
                    {
                        ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f));
                    }
                    else
                    {
                        ray = cam.ScreenPointToRay(Input.mousePosition);
                    }
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, 5, LayerMask.GetMask("NPCClick")) && hit.collider == clickColl)
                    {
                        render.sharedMaterial = hoverMat;
                        canClick = true;
                    }
                }
            }
            if (canClick)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    StartDialog();
                }
            }
            else
            {
                // Reset on every frame the NPC cannot be clicked, so the highlight ends as soon as
                // the aim leaves it.
                render.sharedMaterial = normalMat;
            }
        }

        #region Dialog

        public void NewDialogLine()
        {
            // Picks a random talking face from index 1 up to the last texture; index 0 is the
            // resting face.
            normalMat.mainTexture = hoverMat.mainTexture = textures[UnityEngine.Random.Range(1, textures.Length)];
        }

        public void EndDialog()
        {
            normalMat.mainTexture = hoverMat.mainTexture = textures[0];
            for(int i = 0; i < activateObjectAfterDialog.Length; i++)
            {
                activateObjectAfterDialog[i].SetActive(true);
            }
            for (int i = 0; i < deactivateObjectAfterDialog.Length; i++)
            {
                deactivateObjectAfterDialog[i].SetActive(false);
            }
            if (activateCodeWindowAfterDialog)
            {
                Main.Inst.canUseCodeWindow = true;
            }
            if (winAfterDialog)
            {
                // Marker value that Main.Start checks to unlock the code window and the
                // activateIfWon objects.
                PlayerPrefs.SetInt("gameplayedthrough", 2412344);
            }
        }

        private void StartDialog()
        {
            Main.Inst.SetDialog(startDialog, this);
        }

        /// <summary>
        /// Splits the asset into non-empty lines, and the first line becomes the opening node. A
        /// line indented one tab deeper than a node is one of its choices, and the lines one tab
        /// deeper than a choice follow it, chained by next. A bar character becomes a line break.
        /// Example: Hello, tab Yes, two tabs Great, tab No, Bye gives Hello with choices Yes (then
        /// Great) and No, followed by Bye.
        /// </summary>
        private void PrepareDialog()
        {
            string text = dialog.text;
            var lines = text.Split(Base.Helpers.String.linesSplitter, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return;
            startDialog = new DialogNode();
            startDialog.text = lines[0].Replace("|", "\n");
            DialogGetChoices(startDialog, lines, 0, 0);
            DialogGetLines(startDialog, lines, 0, 0);
        }

        /// <summary>
        /// Collects as choices of dn every line after i that is indented exactly tabLength + 1, and
        /// gives each one its own follow-up lines at tabLength + 2. Deeper lines are skipped as
        /// belonging to those choices, and the first line at tabLength or less ends the search.
        /// </summary>
        private int DialogGetChoices(DialogNode dn, string[] content, int i, int tabLength)
        {
            for (int line = i + 1; line < content.Length; line++)
            {
                string str = content[line];
                string trim = str.TrimStart(tabTrimmer);
                int tab = str.Length - trim.Length;
                if (tab == tabLength + 1)
                {
                    DialogNode tempDialog = new DialogNode();
                    tempDialog.text = trim.Replace("|", "\n");
                    DialogGetLines(tempDialog, content, line, tab + 1);
                    if (dn.choices == null)
                    {
                        dn.choices = new List<DialogNode>();
                    }
                    dn.choices.Add(tempDialog);
                }
                else if (tab <= tabLength)
                {
                    return line;
                }
            }
            return i;
        }
        /// <summary>
        /// Chains the lines after i that are indented exactly tabLength, as dn's next, then that
        /// line's next and so on, collecting each line's choices one level deeper. Deeper lines are
        /// skipped, and the first shallower line ends the chain.
        /// </summary>
        private int DialogGetLines(DialogNode dn, string[] content, int i, int tabLength)
        {
            for (int line = i + 1; line < content.Length; line++)
            {
                string str = content[line];
                string trim = str.TrimStart(tabTrimmer);
                int tab = str.Length - trim.Length;
                if (tab == tabLength)
                {
                    DialogNode tempDialog = new DialogNode();
                    tempDialog.text = trim.Replace("|", "\n");
                    DialogGetChoices(tempDialog, content, line, tab);
                    dn.next = tempDialog;
                    dn = tempDialog;
                }
                else if (tab < tabLength)
                {
                    return line;
                }
            }
            return i;
        }

        /// <summary>
        /// Node of a dialog tree: next is the line that follows, and choices are the answers
        /// offered, or null when there are none.
        /// </summary>
        public class DialogNode
        {
            public string text;
            public DialogNode next;
            public List<DialogNode> choices;
        }

        #endregion

    }
}
