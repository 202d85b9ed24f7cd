using UnityEngine;

/// <summary>
/// A control for labels, begins by sizing down to normal, after waiting in TimeToFade.
/// It then begins to fade after waiting for seconds.
/// </summary>
[RequireComponent(typeof(SpriteText))]
public class UITextFieldCenter : MonoBehaviour
{
	private SpriteText m_stThis;
	private Transform m_trThis;
	
	private float m_fFadeTime;
	private Vector3 m_v3ScaleSteps;
	private float m_fFadeSteps;
	
	
	#region MonoBehaviour functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		m_stThis = gameObject.GetComponent<SpriteText>();
		m_trThis = m_stThis.transform;
	}
	
	#endregion
	
	
	public void SetText(string text, Color color)
	{
		// Uses the default timings, then sets the color after the overload resets it to black.
		SetText(text, 0.2f, 3f, 3f, 1f);
		
		m_stThis.Color = color;
	}
	
	public void SetText(string text, float scaleTime = 0.2f, float startScale = 3f, float timeToFade = 3f, float fadeTime = 1f)
	{
		// Stops any current fade loops that are in progress.
		CancelInvoke("startFade");
		CancelInvoke("fadeText");
		CancelInvoke("scaleText");
		
		m_fFadeTime = fadeTime;
		m_fFadeSteps = Time.fixedDeltaTime / m_fFadeTime;
		// The scale steps evenly down to 1: with start 3, time 0.2 and a 0.02 step, each tick is
		// 0.3.
		m_v3ScaleSteps = Vector3.one * (startScale * Time.fixedDeltaTime / scaleTime);
		
		// Setup
		m_trThis.localScale = Vector3.one * startScale;
		m_stThis.Text = text;
		m_stThis.Color = Color.black;
		setAlpha(1f);
		
		Invoke("startFade", timeToFade);
		InvokeRepeating("scaleText", scaleTime, Time.fixedDeltaTime);
	}
	
	private void scaleText()
	{
		m_trThis.localScale -= m_v3ScaleSteps;
		
		if (m_trThis.localScale.x < 1f) {
			m_trThis.localScale = Vector3.one;
		}
	}
	
	private void startFade()
	{
		// Fading starts fadeTime after startFade and then runs every physics step.
		InvokeRepeating("fadeText", m_fFadeTime, Time.fixedDeltaTime);
	}
	
	private void fadeText()
	{
		setAlpha(m_stThis.Color.a - m_fFadeSteps);
	}
	
	private void setAlpha(float alpha)
	{
		Color tempColor = m_stThis.Color;
		
		// Alpha at or below 0.1 snaps to 0; fadeText keeps repeating once the text is hidden.
		if (alpha <= 0.1f) {
			tempColor.a = 0;
		} else {
			tempColor.a = alpha;
		}
		
		m_stThis.Color = tempColor;
	}
}
