/*
 * Spawns a cube of resolution³ cells, lets the start and pause buttons drive its state, and moves
 * the player camera while the computer runs. Starting disables the player, tweens the grid up, and
 * then Boot hands this computer to Main.Inst. Stopping calls Shutdown at once and then tweens the
 * grid away. The booting and shuttingdown flags block StartStop while either tween is running. Lua
 * calls SetColor, GetColor, WriteText and ShutDownLater on the cells and the text output.
 */
using BraraVan.Base;
using SLua;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MovementEffects;

namespace BraraVan
{
	[CustomLuaClass]
	public class Computer : MonoBehaviour
	{
		[SerializeField]
		private int resolution = 16;
		[SerializeField]
		private string dataName = "mycomputer";
		[SerializeField]
		private float animateTime = 0.5f;
		[SerializeField]
		private Transform raxelsParent;
		[SerializeField]
		private GameObject grid;
		[SerializeField]
		private TextMeshPro gameOutput;
		[SerializeField]
		private Button3D buttonStart;
		[SerializeField]
		private Button3D buttonPause;

		/// <summary>
		/// camDummyDummy is a child of camDummy and sits behind it, so rotating camDummy swings the
		/// camera target around the grid centre.
		/// </summary>
		private Transform camDummyDummy;
		private float camGamePitch;
		private Transform camDummy;

		private bool booting;
		private bool shuttingdown;

		private List<Raxel> raxels;
		/// <summary>
		/// Keyed by zero-based grid coordinate, for SetColor and GetColor.
		/// </summary>
		private Dictionary<Position3, Raxel> raxelsByPos;
		private bool hasUpdateFunction;

		/// <summary>
		/// Set from Lua and reset in Boot; it decides whether Shutdown clears at once or after a
		/// delay.
		/// </summary>
		private bool shutdownlater;

		/// <summary>
		/// Handle of the delayed clear, so Boot can cancel it.
		/// </summary>
		private CoroutineHandle coroutine;

		[DoNotToLua]
		public string DataName { get { return dataName; } }
		[DoNotToLua]
		public TextMeshPro GameOutput { get { return gameOutput; } }

		[DoNotToLua]
		public bool paused { get; private set; }
		[DoNotToLua]
		public bool running { get; private set; }

		[DoNotToLua]
		private void Start()
		{
			// disable grid to allow better editing
			grid.SetActive(false);

			// console / game output
			gameOutput.text = string.Empty;
			// buttons
			buttonPause.gameObject.SetActive(false);

			// spawn raxels
			GenerateRaxels();

			// spawn camera
			InitCam();
		}

		[DoNotToLua]
		private IEnumerator<float> UpdateCR()
		{
			while(true)
			{
				if(!Main.Inst.Player.enabled)
				{
					var camTarget = shuttingdown ? Main.Inst.Player.smoothCam : camDummyDummy;

					// Frame-rate independent smoothing: at 60 fps with rate 5, t = 5/60 ≈ 0.083
					// per frame. Shutdown uses rate 10, so the camera returns faster.
					float t = 1f - Mathf.Pow(1f - (shuttingdown ? 10f : 5f) / 60f, 60f * Time.deltaTime);
					Main.Inst.CamPlayer.transform.position = Vector3.Lerp(Main.Inst.CamPlayer.transform.position, camTarget.position, t);
					Main.Inst.CamPlayer.transform.rotation = Quaternion.Slerp(Main.Inst.CamPlayer.transform.rotation, camTarget.rotation, t);
				}

				// Yaw sways ±5 degrees over time, while pitch comes from PitchCam.
				camDummy.localEulerAngles = new Vector3(camGamePitch, Mathf.Sin(Time.time) * 5f, camDummy.localEulerAngles.z);

				yield return 0f;
			}
		}

		[DoNotToLua]
		public void Resume()
		{
			paused = false;
			buttonPause.SetDesc("PAUSE");
		}

		[DoNotToLua]
		public void PitchCam(float x)
		{
			// Positive x lowers the pitch by 10 degrees per second per unit, kept within ±45.
			camGamePitch = Mathf.Clamp(camGamePitch - 10f * x * Time.deltaTime, -45f, 45f);
		}

		[DoNotToLua]
		private void StartStop()
		{
			if(booting || shuttingdown)
				return;

			if(!running)
			{
				// Starts only while the player is enabled; this branch disables the player until
				// the shutdown tween ends.
				if(!Main.Inst.Player.enabled)
					return;

				Timing.RunCoroutine(UpdateCR(), dataName + "_run");

				booting = true;
				grid.SetActive(true);
				// The grid tweens from nearly zero to resolution over half of animateTime, and
				// Boot runs only when the tween completes.
				grid.transform.localScale = Vector3.one * 0.001f;
				Main.Inst.Player.Enable(false);
				LeanTween.scale(grid, Vector3.one * resolution, animateTime * 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
				{
					Boot();
					booting = false;
				});
				buttonStart.SetDesc("STOP");
			}
			else
			{
				Shutdown();

				shuttingdown = true;
				// The camera coroutine is killed only after this tween, so it keeps gliding back
				// to the player's camera meanwhile.
				LeanTween.scale(grid, Vector3.one * 0.001f, animateTime).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
				{
					shuttingdown = false;
					grid.SetActive(false);
					Timing.KillCoroutines(dataName + "_run");
					Main.Inst.Player.Enable(true);
				});
				buttonStart.SetDesc("START");
			}
		}

		[DoNotToLua]
		private void PauseResume()
		{
			// Pausing is ignored while hasUpdateFunction is true.
			if(hasUpdateFunction)
				return;

			paused = !paused;
			buttonPause.SetDesc(paused ? "RESUME" : "PAUSE");
		}

		public void ClearScreen()
		{
			for(int i = resolution * resolution * resolution - 1; i >= 0; --i)
				raxels[i].SetColor(0);
		}

		// lua
		public void SetColor(int col, float x, float y, float z)
		{
			// Coordinates are 1-based and wrap: with resolution 16, x=1 gives 0, x=16 gives 15,
			// x=17 gives 0 and x=0 gives 15.
			int a = (int)Mathf.Repeat(Mathf.Round(x) - 1f, resolution);
			int b = (int)Mathf.Repeat(Mathf.Round(y) - 1f, resolution);
			int c = (int)Mathf.Repeat(Mathf.Round(z) - 1f, resolution);
			// Wraps the colour index, e.g. with 8 colours 9 becomes 1 and -1 becomes 7.
			col = (int)Mathf.Repeat(col, Main.Inst.colors.Length);
			raxelsByPos[new Position3(a, b, c)].SetColor(col);
		}

		// lua
		public int GetColor(float x, float y, float z)
		{
			int a = (int)Mathf.Repeat(Mathf.Round(x) - 1f, resolution);
			int b = (int)Mathf.Repeat(Mathf.Round(y) - 1f, resolution);
			int c = (int)Mathf.Repeat(Mathf.Round(z) - 1f, resolution);
			return raxelsByPos[new Position3(a, b, c)].color;
		}

		// lua
		public void WriteText(object text)
		{
			GameOutput.text = text == null ? string.Empty : text.ToString();
		}

		// lua
		public void ShutDownLater()
		{
			shutdownlater = true;
		}

		// private
		[DoNotToLua]
		private void InitCam()
		{
			camDummy = new GameObject("<CAMDUMMY>").transform;
			camDummy.SetParent(transform, true);
			camDummyDummy = new GameObject("<CAMDUMMYDUMMY>").transform;
			camDummyDummy.SetParent(camDummy, true);

			camDummyDummy.localPosition = camDummy.localPosition = Vector3.zero;
			camDummyDummy.localRotation = camDummy.localRotation = Quaternion.identity;
			camDummyDummy.localScale = camDummy.localScale = Vector3.one;

			// Larger grids put the camera target farther back.
			camDummyDummy.localPosition = new Vector3(0f, 0f, -resolution * Main.Inst.CamDistFactor);
		}

		[DoNotToLua]
		private void GenerateRaxels()
		{
			int total = resolution * resolution * resolution;
			raxels = new List<Raxel>(total);
			raxelsByPos = new Dictionary<Position3, Raxel>(total);

			// center raxels
			if(raxelsParent.parent == transform)
				raxelsParent.localPosition = Vector3.one * (resolution * -0.5f + 0.5f);

			// With i innermost, list index = i + j·res + k·res², and every cell is added to the
			// list, so ClearScreen reaches each one.
			for(int k = 0; k < resolution; ++k)
			{
				for(int j = 0; j < resolution; ++j)
				{
					for(int i = 0; i < resolution; ++i)
					{
						var pos = new Position3(i, j, k);
						var go = Object.Instantiate(Main.Inst.RaxelPrefab, raxelsParent, false);
						go.name = Main.Inst.RaxelPrefab.name + " " + pos;
						go.transform.localPosition = pos.ToVector();
						var raxel = new Raxel(pos, go);
						raxels.Add(raxel);
						raxelsByPos.Add(pos, raxel);
						raxel.SetColor(0);
					}
				}
			}
		}

		[DoNotToLua]
		private void Boot()
		{
			shutdownlater = false;

			// kill shutdown activity
			if(Timing.KillCoroutines(coroutine) > 0)
			{
				// A pending delayed clear was cancelled, so the clear and the collider removal it
				// would have done are done here.
				ClearScreen();
				foreach(var raxel in raxels)
					Object.Destroy(raxel.go.GetComponent<BoxCollider>());
			}

			// reset defaults
			gameOutput.text = string.Empty;
			running = true;
			paused = false;
			buttonPause.SetDesc("PAUSE");
			buttonPause.gameObject.SetActive(true);

			// Called after running and paused are reset.
			Main.Inst.BootComputer(this);
		}

		[DoNotToLua]
		private void Shutdown()
		{
			paused = false;
			buttonPause.SetDesc("PAUSE");
			hasUpdateFunction = false;

			Main.Inst.ShutdownComputer();

			running = false;
			buttonPause.gameObject.SetActive(false);

			// clear raxels yo
			if(!shutdownlater)
				ClearScreen();
			else
			{
				// Lit cells get a BoxCollider and stay visible for 12 seconds. The delayed clear
				// then removes the colliders, unless Boot cancels it first.
				foreach(var raxel in raxels)
				{
					if(raxel.color > 0)
						raxel.go.AddComponent<BoxCollider>();
				}
				coroutine = Timing.CallDelayed(12f, () =>
				{
					ClearScreen();

					foreach(var raxel in raxels)
						Object.Destroy(raxel.go.GetComponent<BoxCollider>());
				});
			}

			gameOutput.text = string.Empty;
		}
	}
}
