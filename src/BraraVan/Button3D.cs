/*
 * Lights a button with a hover material while the main camera, within 5 units, points at its
 * collider. On a left click it broadcasts a configured message name to a target, pushes the
 * rendered part in and disables itself for 0.25 seconds. Start caches the renderer's original
 * material, which Update restores whenever the button is not pointed at.
 */
using UnityEngine;
using TMPro;
using MovementEffects;

namespace BraraVan
{
	public class Button3D : MonoBehaviour
	{
		[SerializeField]
		private string desc;
		[SerializeField]
		private Material hoverMat;
		[SerializeField]
		private GameObject functionTarget;
		[SerializeField]
		private string functionCall;

		private Material normalMat;
		private Renderer render;
		private Collider coll;

		public void SetDesc(string desc)
		{
			this.desc = desc;
			GetComponentInChildren<TextMeshPro>().text = desc;
		}

		private void Start()
		{
			SetDesc(desc);
			coll = GetComponentInChildren<Collider>();
			render = GetComponentInChildren<Renderer>();
			normalMat = render.sharedMaterial;
		}

		private void Update()
		{
			bool pointing = false;

			var cam = Camera.main;
			if(cam == null)
				return;

			// A squared distance under 25 means within 5 units, the same length as the raycast.
			if((cam.transform.position - transform.position).sqrMagnitude < 25f)
			{
				// With a locked cursor the ray comes from the view centre; otherwise it comes from
				// the mouse position.
				var ray = Cursor.lockState == CursorLockMode.Locked ? cam.ViewportPointToRay(new Vector3(0.5f, 0.5f)) : cam.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit, 5f, LayerMask.GetMask("Button3D")) && hit.collider == coll)
				{
					render.sharedMaterial = hoverMat;
					pointing = true;
				}
			}

			if(pointing)
			{
				if(Input.GetMouseButtonDown(0) && functionTarget != null && !string.IsNullOrEmpty(functionCall))
				{
					functionTarget.BroadcastMessage(functionCall);
					var push = new Vector3(0f, 0f, 0.15f);
					render.transform.localPosition += push;
					// Disabling stops Update until the delayed callback, so held or repeated
					// clicks cannot fire again and the hover material stays meanwhile.
					enabled = false;
					Timing.CallDelayed(0.25f, () =>
					{
						enabled = true;
						render.transform.localPosition -= push;
					});
				}
			}
			else
			{
				render.sharedMaterial = normalMat;
			}
		}
	}
}
