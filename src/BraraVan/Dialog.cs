/*
 * Runs a branching conversation panel over a tree of NPC dialog nodes. SetDialog disables the
 * player, shows the panel and displays the start node. ShowDialogNode then either shows choice
 * buttons, after tweening the panel back to its stored position, or shows the next button, after
 * tweening it to the origin. Nodes with choices are pushed onto a stack, so when a branch runs out
 * OnNextDialog resumes at that node's next. EndDialog tells the NPC and re-enables the player.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

namespace BraraVan
{
    public class Dialog : MonoBehaviour
    {
        public TextMeshProUGUI uiDialogText;
        public RectTransform uiDialog;
        public Button uiButtonNext;
        public Button uiButtonChoicePrefab;

        private NPC.DialogNode curNode;
        private Vector2 dialogStandardPos;

        private NPC npc;
        /// <summary>
        /// Choice nodes already shown; popping one lets a finished branch fall back to the node
        /// after that choice point.
        /// </summary>
        private Stack<NPC.DialogNode> nodeBacktrack = new Stack<NPC.DialogNode>();
        /// <summary>
        /// Pool of choice buttons that only grows and is reused for every later node.
        /// </summary>
        private List<Button> choiceButtons = new List<Button>();

        void Start()
        {
            gameObject.SetActive(false);
            uiButtonChoicePrefab.gameObject.SetActive(false);
            // Remembers the layout position of the panel, which is the position used while choices
            // are shown.
            dialogStandardPos = uiDialog.anchoredPosition;
        }

        public void SetDialog(NPC.DialogNode startNode, NPC npc)
        {
            this.npc = npc;
            uiButtonNext.GetComponentInChildren<Text>().text = "Continue";
            Main.Inst.Player.Enable(false);
            gameObject.SetActive(true);
            // Cleared so choice points from an earlier conversation are never resumed.
            nodeBacktrack.Clear();
            curNode = startNode;
            ShowDialogNode();
        }

        public void EndDialog()
        {
            if (npc != null)
            {
                npc.EndDialog();
                npc = null;
            }
            Main.Inst.Player.Enable(true);
            gameObject.SetActive(false);
        }

        void ShowDialogNode()
        {
            if (curNode == null)
                return;

            // Hides every pooled button first, so a node with fewer choices than the last one
            // shows no leftover buttons.
            for (int i = 0; i < choiceButtons.Count; i++)
                choiceButtons[i].gameObject.SetActive(false);

            uiDialogText.text = curNode.text;
            if(npc != null)
                npc.NewDialogLine();

            if (curNode.choices != null && curNode.choices.Count > 0)
            {
                uiButtonNext.gameObject.SetActive(false);
                nodeBacktrack.Push(curNode);

                //tween dialog to correct place
                Vector2 startPos = uiDialog.anchoredPosition;
                LeanTween.value(0, 1, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(f =>
                {
                    uiDialog.anchoredPosition = Vector2.Lerp(startPos, dialogStandardPos, f);
                }).setOnComplete(() => {
                    // Choices appear only once the half-second move has finished.
                    ShowChoices();
                });
            }
            else
            {
                Vector2 startPos = uiDialog.anchoredPosition;
                LeanTween.value(0, 1, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(f =>
                {
                    uiDialog.anchoredPosition = Vector2.Lerp(startPos, new Vector2(0,0), f);
                });
                // The label reads Bye only when there is no next node and no choice point left to
                // fall back to.
                if (curNode.next == null && nodeBacktrack.Count == 0)
                    uiButtonNext.GetComponentInChildren<Text>().text = "Bye";
                uiButtonNext.gameObject.SetActive(true);
            }
        }

        void ShowChoices()
        {
            if (curNode == null || curNode.choices == null)
                return;

            int count = curNode.choices.Count;
            for (int i = 0; i < count; i++)
            {
                //instantiate button if needed
                if (choiceButtons.Count <= i)
                {
                    var btn = Instantiate(uiButtonChoicePrefab, uiButtonChoicePrefab.transform.parent, true);
                    // Stacks each new copy below the prefab: with a height of 30, the button at i
                    // = 2 moves down 2 * (30 + 3) = 66 units.
                    btn.GetComponent<RectTransform>().anchoredPosition += Vector2.down * i
                        * (uiButtonChoicePrefab.GetComponent<RectTransform>().sizeDelta.y + 3);
                    // Copies the loop variable so each listener keeps its own index rather than
                    // the final value of i.
                    int index = i;
                    btn.onClick.AddListener(() => { ChooseChoice(index); });//Creates garbage.
                    choiceButtons.Add(btn);
                }

                choiceButtons[i].gameObject.SetActive(true);
                choiceButtons[i].GetComponentInChildren<Text>().text = curNode.choices[i].text;
            }
        }

        void ChooseChoice(int index)
        {
            if (curNode == null)
                return;
            // A choice whose next is null ends the conversation at once.
            curNode = curNode.choices[index].next;
            if (curNode == null)
            {
                EndDialog();
            }
            else
            {
                ShowDialogNode();
            }
        }

        public void OnNextDialog()
        {
            if (curNode == null)
                return;
            curNode = curNode.next;

            // Walks back through nested choice points: if both the branch and the popped node have
            // no next, the next stacked node is tried, until one has a next or the stack is empty.
            while (curNode == null && nodeBacktrack.Count > 0)
                curNode = nodeBacktrack.Pop().next;

            if (curNode == null)
            {
                EndDialog();
            }
            else
            {
                ShowDialogNode();
            }
        }
    }
}
