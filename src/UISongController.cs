/*
 * Shows a song's name and artist in a panel and hides it after m_fWaitForDismiss seconds. Each
 * call first stops any pending hide coroutine, so the latest call wins.
 */
using UnityEngine;
using System.Collections;

public class UISongController : MonoBehaviour
{
	[SerializeField] private SpriteText m_stSongName;
	[SerializeField] private SpriteText m_stSongArtist;
	[SerializeField] private UIPanelManager	m_uiPanelSong;
	[SerializeField] private float m_fWaitForDismiss = 3;

	void Awake()
	{
		m_uiPanelSong.Dismiss();
	}

    void OnDestroy()
    {
        StopAllCoroutines();
    }

	public void DisplaySong(string name, string artist)
	{
        StopAllCoroutines();
        // Activating the object lets the coroutine start; the check below still skips the display
        // when a parent is inactive.
        gameObject.SetActive(true);

		if(gameObject.activeInHierarchy && m_uiPanelSong.gameObject.activeInHierarchy)
        {
            m_uiPanelSong.BringIn(0);
            m_stSongName.Text = name;
            m_stSongArtist.Text = artist;

			StartCoroutine(waitForDismiss());
		}
	}
	
	public void DismissSong()
	{
        StopAllCoroutines();
        gameObject.SetActive(true);

        if(gameObject.activeInHierarchy && m_uiPanelSong.gameObject.activeInHierarchy)
            m_uiPanelSong.DismissImmediate();
	}
	
	IEnumerator waitForDismiss()
	{
		yield return new WaitForSeconds(m_fWaitForDismiss);
		m_uiPanelSong.Dismiss();
	}
}
