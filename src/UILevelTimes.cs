/*
 * Shows the best time and the player's own time for a level, each as a label and value pair. Both
 * pairs are hidden on enable and appear only once a nonzero time is set. A time of exactly zero
 * counts as no time and hides its pair again.
 */
using UnityEngine;

public class UILevelTimes : MonoBehaviour {

	[SerializeField] private SpriteText m_stBestTimeLabel;
	[SerializeField] private SpriteText m_stBestTime;

	[SerializeField] private SpriteText m_stMyTimeLabel;
	[SerializeField] private SpriteText m_stMyTime;


	void OnEnable () {
	
		m_stBestTimeLabel.gameObject.SetActive(false);
		m_stBestTime.gameObject.SetActive(false);
		m_stMyTimeLabel.gameObject.SetActive(false);
		m_stMyTime.gameObject.SetActive(false);
	}



	public void SetBestTime(double time) {
        if (time == 0) {
            m_stBestTimeLabel.gameObject.SetActive(false);
            m_stBestTime.gameObject.SetActive(false);
        } else {
            // The label and value are always toggled together, and the value text is formatted in
            // minutes.
            string strTime = Tools.GetFormattedTimeInMinutes(time);
		    m_stBestTimeLabel.gameObject.SetActive(true);
		    m_stBestTime.gameObject.SetActive(true);
		    m_stBestTime.Text = strTime;
		}
	}

	public void SetMyTime(double time) {
        if (time == 0) {
            m_stMyTimeLabel.gameObject.SetActive(false);
            m_stMyTime.gameObject.SetActive(false);
        } else {
            string strTime = Tools.GetFormattedTimeInMinutes(time);
		    m_stMyTimeLabel.gameObject.SetActive(true);
		    m_stMyTime.gameObject.SetActive(true);
		    m_stMyTime.Text = strTime;
		}
	}
}
