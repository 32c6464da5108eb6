/*
 * Hosts the in-game programmable computers. It keeps one SLua state per booted computer, feeds it
 * the player's code from a TextMeshPro input field, and calls the script's global update function
 * on a fixed-rate coroutine. BootComputer builds a fresh state with helper functions bound to this
 * object and the Computer, then loads the saved .lua file and compiles it. ShutdownComputer
 * disposes the state and stops the coroutine. Arrow and space presses are caught in OnGUI and held
 * until the next update tick has seen them, and a draggable divider splits the screen between an
 * editor camera and the player camera.
 */
using MovementEffects;
using BraraVan.Base;
using BraraVan.Base.Helpers;
using SLua;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace BraraVan
{
    /// <summary>
    /// SLua generates bindings for this class, and members marked DoNotToLua are left out of them.
    /// Of its own members, Lua scripts therefore reach Inst, canUseCodeWindow, KeyPressed,
    /// PlaySound and SetDialog.
    /// </summary>
    [CustomLuaClass]
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and other components reach this object through it, so a second Main would
        /// overwrite it.
        /// </summary>
        public static Main Inst { get; private set; }

        [SerializeField] private float camDistFactor = 1.5f;
        /// <summary>
        /// Rate of the SlowUpdate segment that runs the Lua update function; 30 gives one call
        /// every 1/30 s.
        /// </summary>
        [SerializeField] private float targetFramesPerSec = 30;
        [SerializeField] private bool debugMode;
        [SerializeField] private GUISkin guiSkin;
        [SerializeField] private PlayerInput player;
        [SerializeField] private GameObject raxelPrefab;
        [SerializeField] private Camera camPlayer;
        [SerializeField] private Camera camEditor;
        [SerializeField] private Transform editorInterfaceParent;
        [SerializeField] private Texture2D palette;
        [SerializeField] private TextMeshProUGUI tmpSystemTitle;
        [SerializeField] private TMP_InputField codeWindow;
        [SerializeField] private Texture changeWindowMarker;
        [SerializeField] private Sound[] sounds;
        [SerializeField] private Dialog uiDialog;
        [SerializeField] private Texture crosshair;
        [SerializeField] private AudioClip music;
        [SerializeField] private GameObject[] activateIfWon;

        /// <summary>
        /// Divider position each computer had at shutdown, tweened back on its next boot.
        /// </summary>
        private Dictionary<Computer, float> windowX = new Dictionary<Computer, float>();
        private LuaSvr lua;
        /// <summary>
        /// The script's global update function. Null means no script loop is running, which also
        /// ends UpdateComputerCR.
        /// </summary>
        private LuaFunction luaUpdate;
        private bool mouseChangeWindowSize;
        private bool mousePitchComputer;
        /// <summary>
        /// Mouse position of the previous frame, saved at the end of Update so camera pitch and
        /// divider drags use per-frame deltas.
        /// </summary>
        private Vector3 mousePosSave;

        /// <summary>
        /// Indices 0 to 4 are up, down, left, right and space. keysPressed holds a key until the
        /// tick after its release, keysUp marks releases waiting for that tick, and numKeysPressed
        /// counts the held entries for the any-key case of KeyPressed.
        /// </summary>
        private int numKeysPressed;
        private bool[] keysPressed, keysUp;

        /// <summary>
        /// Folder named computers beside the data folder. It holds one lowercase .lua file per
        /// computer and is also where the Lua loader reads modules.
        /// </summary>
        private string mainpath;
        private Computer curComputer;

        /// <summary>
        /// Last Lua error message, drawn over the player view by OnGUI. It is cleared on each run,
        /// boot and shutdown.
        /// </summary>
        private string error;
        private GUIStyle errorStyle;

        [DoNotToLua] public GameObject RaxelPrefab { get { return raxelPrefab; } }
        [DoNotToLua] public float CamDistFactor { get { return camDistFactor; } }
        [DoNotToLua] public PlayerInput Player { get { return player; } }
        [DoNotToLua] public Camera CamPlayer { get { return camPlayer; } }
        /// <summary>
        /// Palette colors indexed from 1. Entry 0 is fully transparent and marks an empty cell;
        /// PrepareColors builds the array.
        /// </summary>
        [DoNotToLua] public Color32[] colors { get; private set; }
        public bool canUseCodeWindow { get; set; }

        #region Awake, Start, Update

        [DoNotToLua]
        private void Awake()
        {
            Inst = this;
            mainpath = Application.dataPath + "/../computers";
            // Module loads read the file straight from the computers folder as raw bytes, and a
            // missing file makes File.Open throw.
            LuaState.loaderDelegate = (filename) =>
            {
                var path = mainpath + "/" + filename + ".lua";
                var s = File.Open(path, FileMode.Open);
                int len = (int)s.Length;
                var buf = new byte[len];
                s.Read(buf, 0, len);
                s.Close();
                return buf;
            };
            lua = new LuaSvr();
            // This first state only lets OnButtonCompile pass its inited check before a computer
            // has booted, where it then stops; AddLua replaces it on every boot.
            lua.init(null, () => { });
            // Copy of the skin style, so OnGUI can change its font size without altering the
            // shared skin.
            errorStyle = new GUIStyle(guiSkin.GetStyle("error"));
        }

        /// <summary>
        /// Runs once per SlowUpdate tick under the tag computerupdate. Releases are applied only
        /// after luaUpdate has run, so a key pressed and released between two ticks is still seen
        /// as held by exactly one update call. While the computer is paused, neither the script nor
        /// the key state advances.
        /// </summary>
        [DoNotToLua]
        private IEnumerator<float> UpdateComputerCR()
        {
            while (luaUpdate != null)
            {
                if (curComputer.paused == false)
                {
                    luaUpdate.call();
                    for (int k = 0; k < keysPressed.Length; k++)
                    {
                        if (keysUp[k])
                        {
                            // Only a press that was counted is taken off the count.
                            if (keysPressed[k]) numKeysPressed--;
                            keysPressed[k] = keysUp[k] = false;
                        }
                    }
                }
                yield return 0;
            }
        }

        [DoNotToLua]
        private void Start()
        {
            if (debugMode)
            {
                canUseCodeWindow = true;
                Debug.Log("DEBUG MODE ACTIVATED");
            }
            // This value matches what NPC.EndDialog stores when winAfterDialog is set, so a
            // finished game unlocks the code window and the activateIfWon objects on later runs.
            if (PlayerPrefs.GetInt("gameplayedthrough", 0) == 2412344)
            {
                canUseCodeWindow = true;
            }
            tmpSystemTitle.text = string.Empty;
            // Five slots, matching the arrows and space handled in OnGUI and the 1-to-5 range of
            // KeyPressed.
            keysPressed = new bool[5];
            keysUp = new bool[5];
            Timing.Instance.TimeBetweenSlowUpdateCalls = 1f / targetFramesPerSec;
            PrepareColors();
            OnButtonLoad();
            // An absolute 1 moves the divider to the left edge, so the player camera starts with
            // nearly the whole screen.
            SetComputerWindowX(1, false);
            for (int i = 0; i < activateIfWon.Length; i++)
            {
                activateIfWon[i].SetActive(PlayerPrefs.GetInt("gameplayedthrough", 0) == 2412344);
            }
            Music.Play(music, 0.35f, 10f);
        }

        [DoNotToLua]
        private void Update()
        {
            if (curComputer != null)
            {
                // A click inside the player view starts pitching the computer camera. The flag
                // stays set until both buttons are up.
                if (camPlayer.pixelRect.Contains(Input.mousePosition))
                {
                    if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                    {
                        mousePitchComputer = true;
                    }
                }
                if (mousePitchComputer && !mouseChangeWindowSize)
                {
                    // Pitch follows the vertical mouse movement since the previous frame and is
                    // suppressed while the divider is being dragged.
                    curComputer.PitchCam(Input.mousePosition.y - mousePosSave.y);
                }
                if (canUseCodeWindow && curComputer.running)
                {
                    var pos = Input.mousePosition;
                    // A left click within 8 pixels of the player view's left edge grabs the
                    // divider.
                    if (Mathf.Abs(pos.x - camPlayer.pixelRect.x) < 8 && Input.GetMouseButtonDown(0))
                    {
                        mouseChangeWindowSize = true;
                    }
                }
                if (canUseCodeWindow && mouseChangeWindowSize)
                {
                    if (!Input.GetMouseButton(0))
                    {
                        mouseChangeWindowSize = false;
                        mousePitchComputer = false;
                    }
                    SetComputerWindowX(Input.mousePosition.x - mousePosSave.x, true);
                }
                if (canUseCodeWindow && curComputer.running && Input.GetKeyDown(KeyCode.F5))
                {
                    OnButtonCompile();
                }
            }
            // Saved after all uses, so the next frame's deltas cover exactly one frame of
            // movement.
            mousePosSave = Input.mousePosition;
            if (!Input.GetMouseButton(0))
            {
                mouseChangeWindowSize = false;
            }
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            {
                mousePitchComputer = false;
            }
        }

        [DoNotToLua]
        private void OnDestroy()
        {
            Timing.KillCoroutines();
        }

        #endregion

        #region OnGUI, Unit Control

        [DoNotToLua]
        private void OnGUI()
        {
            // Draws a 32 by 32 pixel crosshair centred in the player view while no computer is in
            // use.
            if (curComputer == null && player.enabled)
            {
                var wrect = camPlayer.pixelRect;
                GUI.DrawTexture(new Rect(wrect.width * 0.5f - 16, CamPlayer.pixelRect.height * 0.5f - 16, 32, 32), crosshair);
            }
            if (curComputer == null || curComputer.running == false)
            {
                return;
            }
            // Key events are recorded here only while a script loop is active and unpaused. Key
            // events need no drawing, so the method returns after recording them.
            if (Event.current.isKey && luaUpdate != null && curComputer.paused == false)
            {
                if (Event.current.type == EventType.KeyDown)
                {
                    switch (Event.current.keyCode)
                    {
                        case KeyCode.UpArrow:
                            // Key repeat sends further KeyDown events, but the check counts each
                            // held key only once.
                            if (keysPressed[0] == false) { keysPressed[0] = true; numKeysPressed++; }
                            break;
                        case KeyCode.DownArrow:
                            if (keysPressed[1] == false) { keysPressed[1] = true; numKeysPressed++; }
                            break;
                        case KeyCode.LeftArrow:
                            if (keysPressed[2] == false) { keysPressed[2] = true; numKeysPressed++; }
                            break;
                        case KeyCode.RightArrow:
                            if (keysPressed[3] == false) { keysPressed[3] = true; numKeysPressed++; }
                            break;
                        case KeyCode.Space:
                            if (keysPressed[4] == false) { keysPressed[4] = true; numKeysPressed++; }
                            break;
                    }
                }
                else if (Event.current.type == EventType.KeyUp)
                {
                    switch (Event.current.keyCode)
                    {
                        // Releases are only marked here; UpdateComputerCR clears the key after the
                        // next Lua update call.
                        case KeyCode.UpArrow: keysUp[0] = true; break;
                        case KeyCode.DownArrow: keysUp[1] = true; break;
                        case KeyCode.LeftArrow: keysUp[2] = true; break;
                        case KeyCode.RightArrow: keysUp[3] = true; break;
                        case KeyCode.Space: keysUp[4] = true; break;
                    }
                }
                return;
            }
            if (canUseCodeWindow)
            {
                GUI.skin = guiSkin;
                if (string.IsNullOrEmpty(error) == false)
                {
                    // Scales a 20-point font from a 600-pixel-high reference, so a screen 1080
                    // pixels high gets a font size of 36.
                    errorStyle.fontSize = Mathf.RoundToInt(20f * Screen.height / 600f);
                    GUI.Label(camPlayer.pixelRect, error, errorStyle);
                }
                // The divider marker is drawn red unless a drag is in progress or the pointer is
                // within the 8-pixel grab zone.
                if (mouseChangeWindowSize == false)
                {
                    if (Mathf.Abs(Input.mousePosition.x - camPlayer.pixelRect.x) > 8)
                    {
                        GUI.color = new Color(0.8f, 0.1f, 0.1f, 1f);
                    }
                }
                // Draws a 10-pixel-wide marker centred on the divider, at full screen height.
                GUI.DrawTexture(new Rect(camPlayer.pixelRect.x - 5, 0, 10, Screen.height), changeWindowMarker);
                GUI.color = Color.white;
            }
        }

        #endregion

        /// <summary>
        /// Builds the code from the rendered character info rather than codeWindow.text, copying
        /// all but the last counted character; a characterCount of 0 or 1 gives an empty string.
        /// That info is only current after a mesh update, which OnButtonLoad forces before
        /// BootComputer compiles.
        /// </summary>
        [DoNotToLua]
        private void GetCodeText(out string text)
        {
            var str = new StringBuilder();
            int characterCount = codeWindow.textComponent.textInfo.characterCount;
            var charInfo = codeWindow.textComponent.textInfo.characterInfo;
            for (int i = 0; i < characterCount - 1; i++)
            {
                str.Append(charInfo[i].character);
            }
            text = str.ToString();
        }

        /// <summary>
        /// Lua's pressed(k) passes k, or 0 when k is nil. Keys 1 to 5 map to up, down, left, right
        /// and space. Any other number, such as 0 or 6, asks whether any of the five is held.
        /// Example: pressed(3) reads keysPressed[2], the left arrow.
        /// </summary>
        public bool KeyPressed(int key)
        {
            if (key > 0 && key <= keysPressed.Length)
            {
                return keysPressed[key - 1];
            }
            else
            {
                return numKeysPressed > 0;
            }
        }
        /// <summary>
        /// Sound numbers are 1-based and wrap around the array. With 4 sounds, 5 plays the first,
        /// and 0 plays the last because Mathf.Repeat(-1, 4) is 3.
        /// </summary>
        public void PlaySound(int sound)
        {
            sound = (int)Mathf.Repeat(sound - 1, sounds.Length);
            sounds[sound].Play();
        }

        /// <summary>
        /// Runs the code window text in the current Lua state and restarts the update loop. The
        /// global update is cleared first, so code without an update function stops the loop
        /// instead of keeping the previous one; the restarted coroutine then ends at once because
        /// luaUpdate is null.
        /// </summary>
        [DoNotToLua]
        public void OnButtonCompile()
        {
            if (lua == null || lua.inited == false || curComputer == null) return;
            lua.luaState["update"] = null;
            luaUpdate = null;
            Timing.KillCoroutines("computerupdate");
            string s;
            GetCodeText(out s);
            LuaDoString(s);
            luaUpdate = lua.luaState["update"] as LuaFunction;
            Timing.RunCoroutine(UpdateComputerCR(), Segment.SlowUpdate, "computerupdate");
            // Called whether or not the code ran without error.
            curComputer.Resume();
        }

        /// <summary>
        /// Saves the code window text, read the same way as for compiling, to the computer's
        /// DataName file.
        /// </summary>
        [DoNotToLua]
        public void OnButtonSave()
        {
            if (curComputer == null) return;
            string s;
            GetCodeText(out s);
            WriteScript(curComputer.DataName, s);
        }

        /// <summary>
        /// Replaces the code window text with the computer's saved script, or empties it if no file
        /// exists. The forced mesh update lets GetCodeText see the new text at once.
        /// </summary>
        [DoNotToLua]
        public void OnButtonLoad()
        {
            if (curComputer == null) return;
            string s = GetScript(curComputer.DataName);
            if (s == null) { s = string.Empty; }
            codeWindow.text = s;
            codeWindow.textComponent.ForceMeshUpdate();
        }

        public void SetDialog(NPC.DialogNode startNode, NPC npc)
        {
            uiDialog.SetDialog(startNode, npc);
        }

        /// <summary>
        /// Replaces the Lua state with a fresh one, so globals from the previous computer do not
        /// carry over. Once init finishes, the game and the computer are stored as globals and the
        /// helper functions are defined, with missing coordinates defaulting to 1, the first cell.
        /// onDone then runs with the state ready.
        /// </summary>
        [DoNotToLua]
        private void AddLua(Action onDone)
        {
            lua = new LuaSvr();
            lua.init(null, () =>
            {
                lua.luaState["__GAME"] = this;
                lua.luaState["__COMPUTER"] = curComputer;
                lua.luaState.doString(@"
					function clear()
						__COMPUTER:ClearScreen()
					end
					function setcol(c,x,y,z)
						if x==nil then x=1 end
						if y==nil then y=1 end
						if z==nil then z=1 end
						__COMPUTER:SetColor(c,x,y,z)
					end
					function getcol(x,y,z)
						if x==nil then x=1 end
						if y==nil then y=1 end
						if z==nil then z=1 end
						return __COMPUTER:GetColor(x,y,z)
					end
					function pressed(k)
						return __GAME:KeyPressed(k or 0)
					end
					function settext(t)
						__COMPUTER:WriteText(t)
					end
					function playsnd(s)
						__GAME:PlaySound(s)
					end
					function shutdownlater()
						__COMPUTER:ShutDownLater()
					end
				");
                if (onDone != null) onDone();
            });
        }

        /// <summary>
        /// Builds colors from the first pixel row of the palette, shifting every entry up by one so
        /// index 0 is transparent; a palette 16 pixels wide yields 17 entries. For each palette
        /// color it clones the raxel mesh and paints all its vertices that color, so a Raxel
        /// changes color by swapping meshes. Raxel.meshes[0] stays null because Raxel hides its
        /// object for color 0.
        /// </summary>
        [DoNotToLua]
        private void PrepareColors()
        {
            int cols = palette.width;
            colors = new Color32[cols + 1];
            colors[0] = new Color32(0, 0, 0, 0);
            for(int i = 0; i < cols; i++)
            {
                colors[i + 1] = palette.GetPixel(i, 0);
            }
            var mesh = raxelPrefab.GetComponent<MeshFilter>().sharedMesh;
            Raxel.meshes = new Mesh[cols + 1];
            for(int j = 0; j < cols; j++)
            {
                var newMesh = Instantiate(mesh);
                var newColors = new Color32[newMesh.vertexCount];
                for(int k = 0; k < newMesh.vertexCount; k++)
                {
                    newColors[k] = colors[j + 1];
                }
                newMesh.colors32 = newColors;
                Raxel.meshes[j + 1] = newMesh;
            }
        }

        /// <summary>
        /// Looks for a .lua file in the computers folder whose name without extension equals
        /// filename exactly. It returns null if the folder or the file is missing, and the caller
        /// must close the returned reader.
        /// </summary>
        [DoNotToLua]
        public StreamReader GetScriptTextFile(string filename)
        {
            if (Directory.Exists(mainpath) == false) { return null; }
            string[] filePaths = Directory.GetFiles(mainpath);
            foreach(var path in filePaths)
            {
                if (Path.GetExtension(path) == ".lua")
                {
                    string opath = Path.GetFileNameWithoutExtension(path);
                    if(opath == filename)
                    {
                        return File.OpenText(path);
                    }
                }
            }
            return null;
        }

        [DoNotToLua]
        public string GetScript(string filename)
        {
            // Lowercased to match the names that WriteScript creates.
            var stream = GetScriptTextFile(filename.ToLower()); if (stream == null) { return null; }
            string text = stream.ReadToEnd();
            stream.Close();
            return text;
        }

        [DoNotToLua]
        public void WriteScript(string filename, string contents)
        {
            // Names are stored lowercase, so GetScript finds them.
            filename = filename.ToLower();
            // Names containing a path separator are rejected with a logged error, and nothing is
            // written.
            if (filename.Contains("\\") || filename.Contains("/"))
            {
                Debug.LogError("No subfolders in filename!");
                return;
            }
            string path = mainpath + "/" + filename + ".lua";
            if (Directory.Exists(mainpath) == false)
            {
                Directory.CreateDirectory(mainpath);
            }
            // Overwrites any existing file.
            File.WriteAllText(path, contents);
        }

        /// <summary>
        /// Moves the divider between the editor camera on the left and the player camera on the
        /// right. Both edges take the same x, clamped to the range 1 to Screen.width - 1. With
        /// relative set, x is a delta: on a 1920-pixel screen with the divider at 600, a drag of
        /// +30 puts both edges at 630.
        /// </summary>
        [DoNotToLua]
        private void SetComputerWindowX(float x, bool relative)
        {
            var pixrect = camPlayer.pixelRect;
            pixrect.xMin = Mathf.Clamp(relative ? pixrect.xMin + x : x, 1, Screen.width - 1);
            camPlayer.enabled = pixrect.xMin < Screen.width;
            if (camPlayer.isActiveAndEnabled)
            {
                camPlayer.pixelRect = pixrect;
            }

            pixrect = camEditor.pixelRect;
            pixrect.xMax = Mathf.Clamp(relative ? pixrect.xMax + x : x, 1, Screen.width - 1);
            editorInterfaceParent.gameObject.SetActive(pixrect.xMax > 0);
            if (camEditor.isActiveAndEnabled)
            {
                camEditor.pixelRect = pixrect;
            }
        }

        #region Booting and shutting off computer

        /// <summary>
        /// Makes computer the current one and, if it was booted before, tweens its remembered
        /// divider in from the left edge over 0.3 seconds. It then builds a new Lua state whose
        /// ready callback loads the saved script into the code window and compiles it. A computer
        /// booted for the first time keeps the current divider.
        /// </summary>
        [DoNotToLua]
        public void BootComputer(Computer computer)
        {
            if (computer == null) return;
            error = string.Empty;
            curComputer = computer;
            tmpSystemTitle.text = "SYSTEM: " + computer.DataName.ToUpper();
            if (windowX.ContainsKey(computer))
            {
                LeanTween.value(0, windowX[computer], 0.3f).setOnUpdate((float x) =>
                {
                    SetComputerWindowX(x, false);
                });
            }
            AddLua(() =>
            {
                OnButtonLoad();
                OnButtonCompile();
            });
        }

        /// <summary>
        /// Needs a booted computer, since curComputer is used as a dictionary key. The script loop
        /// stops and the state is disposed before the divider is remembered and tweened back to the
        /// left edge over 0.5 seconds. The mouse flags are reset so a drag in progress does not
        /// continue.
        /// </summary>
        [DoNotToLua]
        public void ShutdownComputer()
        {
            error = string.Empty;
            luaUpdate = null;
            lua.luaState.Dispose();
            Timing.KillCoroutines("computerupdate");
            windowX[curComputer] = camPlayer.pixelRect.xMin;
            LeanTween.value(camPlayer.pixelRect.xMin, 1, 0.5f).setOnUpdate((float x) =>
            {
                SetComputerWindowX(x, false);
            });
            tmpSystemTitle.text = string.Empty;
            curComputer = null;
            mousePitchComputer = mouseChangeWindowSize = false;
        }

        #endregion

        /// <summary>
        /// Runs str as a Lua chunk named temp buffer and returns its result, or null on failure.
        /// error is cleared first so a successful run removes an earlier message, and an
        /// exception's message is kept for OnGUI to draw.
        /// </summary>
        [DoNotToLua]
        private object LuaDoString(string str)
        {
            var buffer = Encoding.UTF8.GetBytes(str);
            error = string.Empty;
            try
            {
                object ret;
                if (lua.luaState.doBuffer(buffer, "temp buffer", out ret))
                    return ret;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return null;
        }

    }
}
