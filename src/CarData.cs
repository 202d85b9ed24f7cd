/*
 * Describes one car prefab (type, id, textures, trail assets) and keeps two static caches: every
 * car under the Cars resources, and the car currently picked. Picking a car stores its type and
 * name in the save game, and unlock state lives there under the car's ID.
 */
using UnityEngine;
using System;
using System.Linq;

public class CarData : MonoBehaviour {

	public string CarType = "AirRacer";
	public int ID;
	public bool BUnlocked;
	public Texture2D TxBody;
	public Texture2D TxComplete;
	public Texture2D TxLight;
	public Texture2D TxMisc;
	public Texture2D TxSpoiler;
	public Texture2D TxWheels;
	public Texture2D TxWindows;
	public TrailRenderer BrakeTrail;
	public GameObject ParticlesTrail;

	private static CarData[] m_arrAllCarData;
	private static CarData m_cdSelected;

	/// <summary>
	/// Loads once, then sorts by ID ascending, so IDs 3, 1, 2 come out as 1, 2, 3.
	/// </summary>
	public static CarData[] AllCarData {
		get {
			if (m_arrAllCarData == null) {
				UnityEngine.Object[] carPrefabs = Resources.LoadAll("Cars", typeof(GameObject));
				m_arrAllCarData = new CarData[carPrefabs.Length];

				for (int i = 0; i < carPrefabs.Length; i++) {
					m_arrAllCarData[i] = (carPrefabs[i] as GameObject).GetComponent<CarData>();
				}

				m_arrAllCarData = m_arrAllCarData.OrderBy(cd => cd.ID).ToArray();

				carPrefabs = null;
			}

			return m_arrAllCarData;
		}
	}

	[Obsolete("Does nothing atm.")]
	public static void CleanUp() {
	}

	public static CarData SelectedCar {
		get {
			// Matches on both type and prefab name; with no match it logs, returns null and
			// retries on the next read.
			if (m_cdSelected == null || m_arrAllCarData == null) {
				var type = SaveGame.Instance.MiscData.SelectedCarType;
				var name = SaveGame.Instance.MiscData.SelectedCarName;

				m_cdSelected = AllCarData.FirstOrDefault(cd => cd.CarName == name && cd.CarType == type);

				if (m_cdSelected == null)
					Debug.LogError("Couldn't load car data! " + AllCarData.Length);
			}
			return m_cdSelected;
		}
		// A locked car is ignored and the save game keeps the old choice.
		set {
			if (value.Unlocked) {
				m_cdSelected = value;
				SaveGame.Instance.MiscData.SelectedCarType = m_cdSelected.CarType;
				SaveGame.Instance.MiscData.SelectedCarName = m_cdSelected.CarName;
			}
		}
	}

	public static void ResetSelectedCar() {
		m_cdSelected = null;
	}

	public bool Unlocked {
		get {
			return SaveGame.Instance.GetCarUnlocked(ID);
		}
		set {
			SaveGame.Instance.UnlockCar(ID, value);
		}
	}

	public string CarName {
		get {
			return name;
		}
	}

	private void Start() {

	}
}
