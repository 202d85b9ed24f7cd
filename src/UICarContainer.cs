/*
 * One cell of the car selection grid: it shows a car's preview and, on a tap, fills the shared
 * detail view with that car's name, type, big preview, unlock text and trail particles. An
 * unlocked car becomes the global CarData.SelectedCar and enables the race button, while a locked
 * car disables it. Input is wired only after the end of the frame following enable, and it is
 * removed on disable. Several cells share the same detail widgets, so whichever cell was filled
 * last owns them.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class UICarContainer : MonoBehaviour
{
	#region Unity inspector members

	[SerializeField] private UIRadioBtn m_btnPreview;
	[SerializeField] private SpriteText m_stCarName;
	[SerializeField] private SpriteText m_stCarType;
	[SerializeField] private SpriteText m_stCarUnlockText;
	[SerializeField] private UIButton m_btnRace;
	[SerializeField] private PackedSprite m_psBigPreview;
	[SerializeField] private Transform m_trCarTrailParent;

	#endregion

	#region Members

	private CarData m_cdData;
	private Transform m_trCarTrailCurrent;

	#endregion

	#region Properties

	/// <summary>
	/// The connected data of the car.
	/// </summary>
	/// <value>The connected car data.</value>
	public CarData ConnectedCarData
	{
		get
		{
			return m_cdData;
		}
		// Only the shader differs by unlock state: it is normal for unlocked cars and blackened
		// for locked ones, with the same texture in both. Assigning null stores null but leaves
		// the old material as it is.
		set
		{
			m_cdData = value;

			if (m_cdData != null)
			{
				if (m_cdData.Unlocked)
				{
					m_btnPreview.renderer.material.shader = Shader.Find("Sprite/Vertex Colored, Fast");
					m_btnPreview.renderer.material.SetTexture("_MainTex",m_cdData.TxComplete);
				}
				else
				{
					m_btnPreview.renderer.material.shader = Shader.Find("Sprite/Blackend, Fast");
					m_btnPreview.renderer.material.SetTexture("_MainTex",m_cdData.TxComplete);
				}
			}
		}
	}

	#endregion

	#region MonoBehaviour

	private void OnEnable()
	{		
		StartCoroutine(delayedEnable());
	}

	/// <summary>
	/// Waiting until the end of the frame lets the controller assign ConnectedCarData after
	/// activating the cell, since it calls SetActive(true) before setting the data.
	/// </summary>
	private IEnumerator delayedEnable()
	{
		yield return new WaitForEndOfFrame();

		if (m_cdData != null)
		{
			// Only the cell whose car matches the current selection turns its radio button on, and
			// only that cell fills the shared detail view.
			m_btnPreview.Value = (CarData.SelectedCar.ID == m_cdData.ID);
			m_btnPreview.SetInputDelegate(onInput);

			if (m_btnPreview.Value)
			{
				setCarTexts();
			}
		}
	}

	private void OnDisable()
	{
		// This stops a pending delayedEnable so it cannot register the input delegate after the
		// cell is disabled.
		this.StopAllCoroutines();

		if (m_btnPreview != null)
		{
			m_btnPreview.RemoveInputDelegate(onInput);
		}
	}

	#endregion

	#region Events

	private void onInput(ref POINTER_INFO ptr)
	{
		// Only taps react. A locked car still shows its details, including the unlock hint, but it
		// leaves the current selection unchanged.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (m_cdData.Unlocked)
			{
				m_btnRace.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				CarData.SelectedCar = m_cdData;
			}			
			else
			{
				m_btnRace.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}			
			
			setCarTexts();
		}
	}

	#endregion

	#region Helpers

	private void setCarTexts()
	{
		// This writes into widgets shared by every cell, so the last cell to call it decides what
		// the detail view shows.
		m_stCarName.Text = m_cdData.gameObject.name;

		if (m_stCarType != null)
		{
			m_stCarType.Text = m_cdData.CarType;
		}

		if (m_cdData.Unlocked)
		{
			if (m_psBigPreview.renderer.material == null)
			{
				m_psBigPreview.renderer.material = new Material(Shader.Find("Sprite/Vertex Colored, Fast"));
			}
			else
			{
				m_psBigPreview.renderer.material.shader = Shader.Find("Sprite/Vertex Colored, Fast");
			}

			m_psBigPreview.renderer.material.SetTexture("_MainTex",m_cdData.TxComplete);
		}
		else
		{
			if (m_psBigPreview.renderer.material == null)
			{
				Shader shBlackend = Shader.Find("Sprite/Blackend, Fast");
				m_btnPreview.renderer.material.shader = shBlackend;
				m_psBigPreview.renderer.material = new Material(shBlackend);
			}
			else
			{
				m_psBigPreview.renderer.material.shader = Shader.Find("Sprite/Blackend, Fast");
			}

			m_psBigPreview.renderer.material.SetTexture("_MainTex",m_cdData.TxComplete);
		}		

		// set unlockstring from progression manager
		Localization.XML.Item item = Progression.GetCarUnlockText(m_cdData.CarType, m_cdData.gameObject.name);		

		// A locked car's format gets the quoted item text and its tooltip, while an unlocked car's
		// gets only the quoted text. For example, Text "Win" becomes "\"Win\"". Without an item
		// the line is cleared.
		if (item != null)
		{
			if (!m_cdData.Unlocked)
			{
				m_stCarUnlockText.Text =
				string.Format(Localization.GetLocalizationItem("MENU_CAR_UNLOCK").Text, '"' + item.Text + '"', item.Tooltip);
			}
			else
			{
				m_stCarUnlockText.Text =
				string.Format(Localization.GetLocalizationItem("MENU_CAR_UNLOCKED").Text, '"' + item.Text + '"');
			}
		}
		else
		{
			m_stCarUnlockText.Text = string.Empty;
		}

		// A leftover "Trail(Clone)" child is destroyed at the end of the frame, and the tracked
		// trail is destroyed at once, so a new trail never stacks on an old one.
		Transform tr = m_trCarTrailParent.Find("Trail(Clone)");

		if (tr != null)
		{
			GameObject.Destroy(tr.gameObject);
		}

		if (m_trCarTrailCurrent != null)
		{
			GameObject.DestroyImmediate(m_trCarTrailCurrent.gameObject);
		}

		m_trCarTrailCurrent = (GameObject.Instantiate(m_cdData.ParticlesTrail) as GameObject).transform;

		// Particles are enlarged for the menu view, so a start size of 2 becomes 16, and every
		// child system gets a start speed of 500.
		m_trCarTrailCurrent.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(ps => { ps.startSize *= 8; ps.startSpeed = 500; });

		m_trCarTrailCurrent.parent = m_trCarTrailParent;
		m_trCarTrailCurrent.localPosition = new Vector3(0,0,50);
		m_trCarTrailCurrent.localScale = Vector3.one;
		m_trCarTrailCurrent.localEulerAngles += new Vector3(0,- 90,0);
		// Only the root object moves to the UI layer, and its children keep their own layers.
		m_trCarTrailCurrent.gameObject.layer = LayerMask.NameToLayer("UI");
	}

	#endregion
}
