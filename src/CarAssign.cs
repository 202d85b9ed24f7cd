/*
 * Dresses a car object from the selected car data on Awake. It sets each graphics renderer's main
 * texture by its object name, spawns the selected particle trail under its dummy, and swaps the
 * brake trail child for a copy of the selected one; CarData.SelectedCar must resolve by then.
 */
using UnityEngine;

public class CarAssign : MonoBehaviour {

	private Transform m_trGraphicsHolder;
	private Transform m_trTrailHolder;
	private Transform m_trBrakeHolder;

	private void Awake() {

		m_trGraphicsHolder = transform.FindChild("Graphics");
		m_trTrailHolder = transform.FindChild("ParticleTrailDummy");
		m_trBrakeHolder = transform.FindChild("BrakeTrail");

		setCar();
	}

	private void setCar() {

		Renderer ren;

		// Walks the graphics holder and all its descendants; names without a case, and Shadow,
		// keep their current texture.
		foreach (Transform child in m_trGraphicsHolder.GetComponentsInChildren<Transform>()) {
			ren = child.renderer;

			switch (child.name) {

				case "Body":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxBody);
					break;
				case "Light":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxLight);
					break;
				case "Misc":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxMisc);
					break;
				case "Shadow":
					break;
				case "Spoiler":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxSpoiler);
					break;
				case "Wheels":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxWheels);
					break;
				case "Windows":
					ren.material.SetTexture("_MainTex", CarData.SelectedCar.TxWindows);
					break;

			}

		}

		Transform trail = (Instantiate(CarData.SelectedCar.ParticlesTrail) as GameObject).transform;
		trail.parent = m_trTrailHolder;
		trail.localScale = Vector3.one;
		trail.localPosition = Vector3.zero;
		trail.localRotation = Quaternion.identity;

		// The copy takes the old child's name and parent, then the old child is destroyed at once
		// so only the copy stays there.
		trail = (Instantiate(CarData.SelectedCar.BrakeTrail.gameObject) as GameObject).transform;
		trail.name = m_trBrakeHolder.name;
		trail.parent = m_trBrakeHolder.parent;
		trail.localPosition = Vector3.zero;

		DestroyImmediate(m_trBrakeHolder.gameObject);
	}
}
