using UnityEngine;

/// <summary>
/// Controls the on hit action of an UI pause button.
/// </summary>
public class BtnPause : BtnBase
{
	#region Unity inspector members

	/// <summary>
	/// If the pause button will pause the game.
	/// </summary>
	[SerializeField] protected bool m_bPause;

	#endregion
	
	#region MonoBehaviour's virtual/abstract methods

	/// <summary>
	/// Only the menu and continue buttons keep Update running, so only they react to the
	/// controller's Menu button.
	/// </summary>
	private void Awake()
	{
		this.enabled = (this.name == "00_MenuButton" || this.name == "00_BtnContinue");
	}

	private void Update()
	{
		if (MogaInput.GetButtonDown("Menu"))
		{
			// because of the starthandle when starting the level through button
			UIBtnChangePanel btn = this.gameObject.GetComponent<UIBtnChangePanel>();
			if (btn != null && !string.IsNullOrEmpty(btn.panel) && btn.panelManager != null)
			{
				// A fresh pointer event with the button's own trigger event makes the panel change
				// run as if the button were touched.
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.evt = btn.whenToInvoke;
				btn.OnInput(ptr);
			}
		}
	}

	#endregion

	#region Button's virtual/abstract methods

	public override void DoAction()
	{
		base.DoAction();

		if (GameMode.Instance != null)
		{
			GameMode.Instance.Pause(m_bPause);
		}

		if (m_bPause)
		{
			// A time scale of zero freezes physics and time-based movement while paused.
			Time.timeScale = 0;

			if (SoundSystem.Instance != null)
			{ SoundSystem.Instance.Mute(true); }
		}
		else
		{
			// Restores the physics step to 1/30 s before time runs again.
			Time.fixedDeltaTime = 0.033333335f;

			Time.timeScale = Config.DEFAULT_TIME_SCALE;

			if (SoundSystem.Instance != null)
			{ SoundSystem.Instance.Mute(false); }
		}
	}

	#endregion
}
