/*
 * On start, gives a main-menu tile a random level preview as its texture. It draws from official
 * or editor levels according to its configured location. It falls back to cached levels when that
 * set is empty or the location is another one.
 */
using UnityEngine;

public class UIMainMenuChallengeBtn : MonoBehaviour {

	[SerializeField] private ELevelLocation m_levelLocation;
	[SerializeField] private UIButton m_btnTrackSelection;
	[SerializeField] private Renderer m_rendImage;


	private void Start () {
		m_btnTrackSelection.scriptWithMethodToInvoke = this;
		m_btnTrackSelection.methodToInvoke = "onTrackSelect";

		updateImage();
	}

	private void OnDestroy() {
		// The texture is a level's shared preview, so the tile only lets go of it.
		m_rendImage.material.SetTexture("_MainTex", null);
	}

	private void updateImage() {

		if (m_levelLocation == ELevelLocation.OFFICIAL) {
			LevelData[] ldOfficial = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL);
			if (ldOfficial != null && ldOfficial.Length > 0) {				
				// With a single level the range is 0 to 0, so index 0 is used.
				m_rendImage.material.SetTexture("_MainTex", ldOfficial[Random.Range(0,ldOfficial.Length-1)].Preview);
				return;
			}
		} else if (m_levelLocation == ELevelLocation.EDITOR) {
			LevelData[] ldEditor = LevelDataManager.GetLevelData(ELevelLocation.EDITOR);
			if (ldEditor != null && ldEditor.Length > 0) {				
				m_rendImage.material.SetTexture("_MainTex", ldEditor[Random.Range(0,ldEditor.Length-1)].Preview);
				return;
			}
		}


		// Reached when the chosen source has no levels or the location is neither official nor
		// editor. With no cached levels, the texture is left unchanged.
		LevelData[] ldCache = LevelDataManager.GetLevelData(ELevelLocation.CACHE);
		 if (ldCache != null && ldCache.Length > 0) {				
			m_rendImage.material.SetTexture("_MainTex", ldCache[Random.Range(0,ldCache.Length-1)].Preview);
		}

	}

	private void onTrackSelect() {
	}
}
