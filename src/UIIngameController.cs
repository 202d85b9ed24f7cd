/*
 * Drives the in-race HUD. Setup caches the car, lap and checkpoint totals and the score time,
 * fills the labels and places the on-screen checkpoint arrow. After that, callers push progress
 * through UpdateCheckpoints, UpdateCurrentLap and UpdateTime, while FixedUpdate refreshes the
 * speed label and turns the off-screen arrow toward m_v2NextCheckpoint. Times arrive in
 * milliseconds and are divided by 1000 before formatting. Reset reruns Setup with the stored
 * values, and the tutorial panels advance on a timed chain of coroutines.
 */
using UnityEngine;
using System.Collections;

public class UIIngameController : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_stLapsCurrent;
	[SerializeField]
	private SpriteText m_stLapsTotal;
	[SerializeField]
	private SpriteText m_stCheckpointsCurrent;
	[SerializeField]
	private SpriteText m_stCheckpointsTotal;
	[SerializeField]
	private SpriteText m_stCheckpointTime;
	[SerializeField]
	private SpriteText m_stCheckpointGhostTime;
	[SerializeField]
	private SpriteText m_stLevelCurrentTime;
	[SerializeField]
	private SpriteText m_stLevelScoreTime;
	[SerializeField]
	private SpriteText m_stSpeedLabel;
	[SerializeField]
	private SpriteText m_stGhostTimeLabel;
	
	[SerializeField]
	private Transform m_trCheckpointArrowOffscreen;
    [SerializeField]
    private Transform m_trCheckpointArrowOnscreen;
	
	[SerializeField]
	private UIPanelManager m_pmTutorial;
	
	[SerializeField]
	private float m_fTimeToShowCheckpoint = 3f;
	[SerializeField]
	private float m_fTimeFadeCheckpoint = 1f;

    private Renderer m_rendCheckpointArrowOnScreen;

	private Color m_colCheckpointBetter = Colors.LimeGreen;
	private Color m_colCheckpointWorse = Colors.SmoothRed;
	private Color m_colCheckpointSame = Color.black;
	
	private Localization.XML.Item m_locaLapItem;
	private Localization.XML.Item m_locaCheckItem;
	
	private Transform m_trCar;
	private Vector2 m_v2FirstCheckpoint;
	private ERotation m_rotFirstCheckpoint;
	private Vector2 m_v2NextCheckpoint;
	/// <summary>
	/// Holds the lap total given to Setup, shown as the "/total" part of the lap label rather than
	/// being counted down.
	/// </summary>
	private int m_iLapsToGo;
	private int m_iCheckpointsToGo;
	/// <summary>
	/// Score time in milliseconds; a value of zero or less hides both the score label and the ghost
	/// label.
	/// </summary>
	private float m_fScoreTime;
	private bool m_bSetupComplete;
	
	
	public void Setup(int laps, int checkpoints, float scoreTime, Vector2 firstCheckPos, ERotation firstCheckRot)
	{
		// If no object named Car exists, Find returns null and the .transform access throws.
		m_trCar = GameObject.Find("Car").transform;
		
		m_iLapsToGo = laps;
		m_iCheckpointsToGo = checkpoints;
		m_fScoreTime = scoreTime;
		
		if (m_fScoreTime > 0)
		{
			m_stLevelScoreTime.gameObject.SetActive(true);
			m_stGhostTimeLabel.gameObject.SetActive(true);
			// The value is in milliseconds, so a score time of 83500 is formatted as 83.5 seconds.
			m_stLevelScoreTime.Text = Tools.GetFormattedTimeInMinutes(scoreTime / 1000f);
		}
		else
		{
			m_stLevelScoreTime.gameObject.SetActive(false);
			m_stGhostTimeLabel.gameObject.SetActive(false);
		}
		
		onLanguageSwitch();
		
		setFormattedCheckpoint(0, checkpoints);
		// Laps start counting at 1, while checkpoints start at 0.
		setFormattedLap(1, laps);
		// Both checkpoint time labels start fully transparent and only appear once
		// fadeCheckpointText runs after a checkpoint.
		setColorAlpha(ref m_stCheckpointGhostTime, 0f);
		setColorAlpha(ref m_stCheckpointTime, 0f);
		
		// Initial stuff for first checkpoint.
		m_v2FirstCheckpoint = firstCheckPos;
		m_v2NextCheckpoint = firstCheckPos;
		m_rotFirstCheckpoint = firstCheckRot;
		
		// ONSCREEN
		m_trCheckpointArrowOnscreen.parent = GameObject.Find("Level Layers").transform;
		m_rendCheckpointArrowOnScreen = m_trCheckpointArrowOnscreen.renderer;
		setCheckpointOnscreen(firstCheckPos, firstCheckRot, false);
		
		// Removed first, so a repeated Setup (each race start, Reset) keeps one subscription;
		// OnDestroy removes it.
		UIButtonSwitchLocalization.OnLanguageSwitch -= onLanguageSwitch;
		UIButtonSwitchLocalization.OnLanguageSwitch += onLanguageSwitch;
		
		m_bSetupComplete = true;
	}
	
	private void OnDestroy()
	{
		UIButtonSwitchLocalization.OnLanguageSwitch -= onLanguageSwitch;
	}
	
	public void ShowTutorial(bool show)
	{
		if (show)
		{
			m_pmTutorial.BringIn(0);

            StartCoroutine(nextTutorialStep(1));
		}
		else
		{
			m_pmTutorial.DismissImmediate();
		}
	}
	
	/// <summary>
	/// Trace: ShowTutorial shows panel 0, then index 1 shows panel 1 after 2.5 s, index 2 shows
	/// panel 2, and index 3 dismisses the manager, about 7.5 s after the start. StopAllCoroutines
	/// in UpdateCheckpoints or Reset cuts this chain short.
	/// </summary>
	private IEnumerator nextTutorialStep(int index)
	{
		yield return new WaitForSeconds(2.5f);
		
		if (index + 1 > 3) {
			m_pmTutorial.Dismiss();
			yield break;
		}
		
		m_pmTutorial.BringIn(index, UIPanelManager.MENU_DIRECTION.Forwards);
		
		StartCoroutine(nextTutorialStep(index + 1));
	}
	
	private void onLanguageSwitch()
	{
		m_locaLapItem = Localization.GetLocalizationItem("INGAME_DRIVE_TXT_LAP");
		m_locaCheckItem = Localization.GetLocalizationItem("INGAME_DRIVE_TXT_CHECK");
		
		// There is no default case, so any other selection leaves the label text as it was.
		switch (GhostController.CurrentGhost) {
		case EGhostSelection.BRONZE:
			m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_BRONZE").Text;
			break;
		case EGhostSelection.SILVER:
			m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_SILVER").Text;
			break;
		case EGhostSelection.GOLD:
			// In the level editor, or when the selected level is not official, the gold ghost is
			// labelled as the author's time.
			if ( Application.loadedLevelName == "LevelEditor" || LevelDataManager.OfficialSelected == false)
			{
				m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_AUTHOR").Text;
			}
			else
			{
				m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_GOLD").Text;
			}
			break;
		case EGhostSelection.MY:
			m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_PERSONAL_BEST").Text;
			break;
		case EGhostSelection.OTHER:
			m_stGhostTimeLabel.Text = Localization.GetLocalizationItem("GENERAL_MEDAL_TXT_CHALLENGE").Text;
			break;
		}
	}
	
	public void UpdateCurrentLap(int lap)
	{
		setFormattedLap(lap, m_iLapsToGo);
	}
	
	public void UpdateCheckpoints(int check, double time, double ghostTime, Vector2 nextCheckpointWorldPos, ERotation nextCheckpointRot, bool isNextStart)
	{
		// Stops any running fade and bounce, and also the tutorial chain, before the new
		// checkpoint data restarts them.
		StopAllCoroutines();
		
		m_v2NextCheckpoint = nextCheckpointWorldPos;
		setFormattedCheckpoint(check, m_iCheckpointsToGo);
		m_stCheckpointTime.Text = Tools.GetFormattedTimeInMinutes(time / 1000d);
		
		// A ghost time of 0 means there is nothing to compare against, so the label is hidden,
		// although its text and colour are still set below.
		if (ghostTime == 0) {
			if (m_stCheckpointGhostTime.gameObject.activeSelf) {
				m_stCheckpointGhostTime.gameObject.SetActive(false);
			}
		}
		else if (m_stCheckpointGhostTime.gameObject.activeSelf == false)
		{
			m_stCheckpointGhostTime.gameObject.SetActive(true);
		}
		
		m_stCheckpointGhostTime.Text = getFormattedGhostCheckpoint(time, ghostTime);
		
		setCheckpointOnscreen(nextCheckpointWorldPos, nextCheckpointRot, isNextStart);
		
		// Fade
		if (this.enabled && this.gameObject.activeSelf)
		{
			StartCoroutine(fadeCheckpointText(m_fTimeToShowCheckpoint, m_fTimeFadeCheckpoint));
		}
	}
	
	public void UpdateTime(double time)
	{
		m_stLevelCurrentTime.Text = Tools.GetFormattedTimeInMinutes(time / 1000d);
	}
	
	/// <summary>
	/// A newScore of 0 keeps the previous score time. Any other value replaces it, and because
	/// Setup stores it, later Resets keep it too.
	/// </summary>
	public void Reset(float newScore = 0)
	{
		StopAllCoroutines();
		
		if (newScore == 0) {
			Setup(m_iLapsToGo, m_iCheckpointsToGo, m_fScoreTime, m_v2FirstCheckpoint, m_rotFirstCheckpoint);
		} else {
			Setup(m_iLapsToGo, m_iCheckpointsToGo, newScore, m_v2FirstCheckpoint, m_rotFirstCheckpoint);
		}
	}
	
	private void FixedUpdate()
	{
		// Before Setup runs, m_trCar is unset, so nothing here may run.
		if (!m_bSetupComplete) { return; }
			
		if (RealCarMovementController.Instance != null)
		{
			// The speed is rounded to the nearest integer, so 57.6 is shown as "58 km/h".
			m_stSpeedLabel.Text = Mathf.RoundToInt(RealCarMovementController.Instance.Speed) + " km/h";
		}
		setCheckpointOffscreen(m_trCar.position, m_v2NextCheckpoint);
		
	}
	
	private void setCheckpointOnscreen(Vector2 pos, ERotation rot, bool isNextStart)
	{
		// Set Enabled
		if (!m_trCheckpointArrowOnscreen.gameObject.activeSelf) {
			m_trCheckpointArrowOnscreen.gameObject.SetActive(true);
		}

		m_trCheckpointArrowOnscreen.gameObject.layer = LayerMask.NameToLayer("Default");

		// Set Rotation
		Vector3 arrowRotation = m_trCheckpointArrowOnscreen.localEulerAngles;
		// Left and right checkpoints turn the arrow 90 degrees around z; top and bottom leave it
		// at 0.
		if (rot == ERotation.LEFT || rot == ERotation.RIGHT)
		{
			arrowRotation.z = 90;
		}
		else
		{
			arrowRotation.z = 0;
		}
		m_trCheckpointArrowOnscreen.localEulerAngles = arrowRotation;
		
		
		// Set position
		Vector3 posCheckpointBlock = pos;
		float factor = 40.96f;
		// Adds 40.96 to x and y; for example, (100, 200) becomes (140.96, 240.96). The z offset is
		// overwritten below.
		posCheckpointBlock += Vector3.one * (factor);
		
		if (isNextStart)
		{
			// When the next checkpoint is the start, the arrow shifts a further 24.576 (40.96 ×
			// 0.6) along the rotation, for example +24.576 on y for TOP.
			factor = factor * 0.6f;
			switch (rot)
			{
			case ERotation.TOP:
				posCheckpointBlock.y += factor;
				break;
			case ERotation.RIGHT:
				posCheckpointBlock.x += factor;
				break;
			case ERotation.BOTTOM:
				posCheckpointBlock.y -= factor;
				break;
			case ERotation.LEFT:
				posCheckpointBlock.x -= factor;
				break;
			}
		}
		
		posCheckpointBlock.z = -30;
		
		m_trCheckpointArrowOnscreen.position = posCheckpointBlock;
	}
	
	private void setCheckpointOffscreen(Vector2 carPos, Vector2 checkPos)
	{
		// Set Enabled
		if (!m_trCheckpointArrowOffscreen.gameObject.activeSelf) {
			m_trCheckpointArrowOffscreen.gameObject.SetActive(true);
		}
		
		// Find angle
		checkPos += Vector2.one * Config.LEVEL_TILE_SIZE * Config.LEVEL_SCALE / 2; //Offset, make it the center.
		float angle = Tools.Angle360(carPos, checkPos) - 90f;
		
		// Rotate and position it
		Vector3 euler = m_trCheckpointArrowOffscreen.eulerAngles;
		euler.z = angle;
		m_trCheckpointArrowOffscreen.eulerAngles = euler;
	}
	
	private void setFormattedCheckpoint(int current, int total)
	{
		m_stCheckpointsCurrent.Text = current.ToString();
		m_stCheckpointsTotal.Text = "/" + total;

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(bounceIn(m_stCheckpointsCurrent));
        }
	}
	
	private void setFormattedLap(int current, int total)
	{
		m_stLapsCurrent.Text = current.ToString();
		m_stLapsTotal.Text = "/" + total;
	}
	
	/// <summary>
	/// Also sets the label colour as a side effect. Example: myTime 61000 and ghostTime 60000 give
	/// a result of -1000, so the label turns red and reads "+ " followed by 1 second, since the
	/// difference is made positive.
	/// </summary>
	private string getFormattedGhostCheckpoint(double myTime, double ghostTime)
	{
		double result = ghostTime - myTime;
		string beginning = string.Empty;
		
		if (myTime < ghostTime)
		{
			m_stCheckpointGhostTime.Color = m_colCheckpointBetter;
			beginning = "- ";
		} 
		else if (myTime > ghostTime)
		{
			m_stCheckpointGhostTime.Color = m_colCheckpointWorse;
			beginning = "+ ";
		} 
		else
		{
			m_stCheckpointGhostTime.Color = m_colCheckpointSame;
			beginning = "* ";
		}
		
		if (result < 0)
		{
			result = result * -1f;
		}
		
		beginning += Tools.GetFormattedTimeInMinutes(result / 1000f);
		
		return beginning;
	}
	
	
	/// <summary>
	/// Starts at scale 3 and squares the step factor every fixed step. At a 0.02 s step the scale
	/// goes 3, 2.97, 2.925, 2.824, 2.31, and the next step pushes it below 1, so the loop ends and
	/// the scale is clamped to exactly one.
	/// </summary>
	private IEnumerator bounceIn(SpriteText text)
	{
	    var tr = text.transform;

		tr.localScale = Vector3.one * 3f;

		Vector3 scale = tr.localScale;
		float factor = 1.5f;

		while (tr.localScale.x > 1)
		{
			tr.localScale -= Vector3.one * Time.fixedDeltaTime * factor;
			factor *= factor;
			yield return new WaitForFixedUpdate();
		}

		tr.localScale = Vector3.one;
	}
	
	private IEnumerator fadeCheckpointText(float showTime, float fadeTime)
	{
		// Setting up
		setColorAlpha(ref m_stCheckpointGhostTime, 1f);
		setColorAlpha(ref m_stCheckpointTime, 1f);
		// Example: with a 0.02 s fixed step and a fadeTime of 1, alpha drops by 0.02 per step,
		// about 50 steps after the showTime wait.
		float fadeStep = Time.fixedDeltaTime / fadeTime;
		
		// Wait for it
		yield return new WaitForSeconds(showTime);
		
		// Fade
		float alpha = 1f;
		while (alpha > 0) {
			setColorAlpha(ref m_stCheckpointGhostTime, alpha);
			setColorAlpha(ref m_stCheckpointTime, alpha);
			
			alpha -= fadeStep;
			if (alpha <= 0) {
				alpha = 0;	
			}
			yield return new WaitForFixedUpdate();
		}
	}
	
	private void setColorAlpha(ref SpriteText spriteText, float alpha)
	{
		Color color = spriteText.Color;
		// Any alpha at or below 0.1 snaps to fully transparent, so the fade disappears a few steps
		// before alpha reaches zero.
		if (alpha <= 0.1f) {
			color.a = 0;
		} else {
			color.a = alpha;	
		}
		spriteText.SetColor(color);
	}
}
