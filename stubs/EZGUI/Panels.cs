// GUI toolkit stand-in (EZ GUI): panels, the panel manager, the scroll list and the UI manager; transitions complete at once, except a dismiss forwards (a second).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EZTransition { }

/// <summary>A panel: bringing it in activates its object at its parent's origin, dismissing it deactivates it where the scene put it (a panel put away from the origin slides).</summary>
public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	/// <summary>The number UIPanelManager.BringIn(int) finds it by; when negative, its place among the manager's children.</summary>
	public int index = -1;
	private Vector3? m_v3Away;

	public virtual void BringIn() { place(true); gameObject.SetActive(true); }
	public virtual void Dismiss() { place(false); gameObject.SetActive(false); }

	private void place(bool shown)
	{
		if (m_v3Away == null) m_v3Away = transform.localPosition;
		transform.localPosition = shown ? Vector3.zero : m_v3Away.Value;
	}

	/// <summary>Called once when the running transition ends; transitions end at once, so it is called now.</summary>
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		if (del != null) del(this, new EZTransition());
	}
}

public class UIPanel : UIPanelBase { }

/// <summary>Shows one of its child panels at a time, found by name, index or reference.</summary>
public class UIPanelManager : MonoBehaviour
{
	public enum MENU_DIRECTION { Forwards }

	private UIPanelBase m_current;

	public UIPanelBase CurrentPanel { get { return m_current; } }
	public int TransitioningPanelCount { get { return 0; } }

	private List<UIPanelBase> panels()
	{
		List<UIPanelBase> list = new List<UIPanelBase>();
		for (int i = 0; i < transform.childCount; i++)
		{
			UIPanelBase p = transform.GetChild(i).GetComponent<UIPanelBase>();
			if (p != null) list.Add(p);
		}
		return list;
	}

	private UIPanelBase find(string panelName)
	{
		UIPanelBase p = panels().Find(x => x.name == panelName);
		if (p == null) Debug.LogWarning("Panel manager " + name + " has no panel " + panelName);
		return p;
	}

	private UIPanelBase find(int panelIndex)
	{
		List<UIPanelBase> list = panels();
		UIPanelBase p = list.Find(x => x.index == panelIndex);
		if (p == null && panelIndex >= 0 && panelIndex < list.Count && list[panelIndex].index < 0) p = list[panelIndex];
		if (p == null) Debug.LogWarning("Panel manager " + name + " has no panel " + panelIndex);
		return p;
	}

	/// <summary>Activates the panel and dismisses every other panel of this manager.</summary>
	public void BringIn(UIPanelBase panel)
	{
		if (panel == null) return;
		foreach (UIPanelBase p in panels())
		{
			if (p != panel && p.gameObject.activeSelf) p.Dismiss();
		}
		m_current = panel;
		panel.BringIn();
	}

	public void BringIn(string panelName) { BringIn(find(panelName)); }
	public void BringIn(int panelIndex) { BringIn(find(panelIndex)); }
	public void BringIn(int panelIndex, MENU_DIRECTION dir) { BringIn(find(panelIndex)); }
	public void BringInImmediate(string panelName) { BringIn(find(panelName)); }
	public void BringInImmediate(int panelIndex) { BringIn(find(panelIndex)); }

	public void Dismiss()
	{
		if (m_current != null) m_current.Dismiss();
		m_current = null;
	}

	/// <summary>Dismisses through the panel's transition: the panel stays shown for it (a second), then goes.</summary>
	public void Dismiss(MENU_DIRECTION dir)
	{
		StopAllCoroutines();
		StartCoroutine(dismiss(m_current));
		m_current = null;
	}

	private IEnumerator dismiss(UIPanelBase panel)
	{
		yield return new WaitForSeconds(1f);
		if (panel != null && panel != m_current) panel.Dismiss();
	}

	public void DismissImmediate() { Dismiss(); }
}

/// <summary>A list that parents its items under itself, one under another, and holds a scroll position in 0..1.</summary>
public class UIScrollList : MonoBehaviour
{
	/// <summary>The distance between two items (inspector value).</summary>
	public float itemSpacing = 100f;
	private List<GameObject> m_items = new List<GameObject>();
	private float m_fScrollPos;

	public float ScrollPosition { get { return m_fScrollPos; } }

	public void AddItem(GameObject item)
	{
		item.transform.parent = transform;
		item.transform.localPosition = new Vector3(0f, -m_items.Count * itemSpacing, 0f);
		m_items.Add(item);
	}

	public void ClearList(bool destroy)
	{
		foreach (GameObject item in m_items)
		{
			if (item == null) continue;
			if (destroy) Destroy(item); else item.transform.parent = null;
		}
		m_items.Clear();
	}

	public void ScrollListTo(float pos) { m_fScrollPos = Mathf.Clamp01(pos); }

	/// <summary>A negative amount (wheel down) moves further down the list.</summary>
	public void ScrollWheel(float amount) { ScrollListTo(m_fScrollPos - amount); }
}

/// <summary>The toolkit's input manager: the mouse is the pointer (taps also go to the controls directly).</summary>
public class UIManager : MonoBehaviour
{
	private static UIManager m_instance;
	private AutoSpriteControlBase m_pressed;
	private Vector3 m_v3Last;

	public bool blockInput;

	public static UIManager instance
	{
		get
		{
			if (m_instance == null) m_instance = FindObjectOfType(typeof(UIManager)) as UIManager;
			if (m_instance == null) m_instance = new GameObject("UIManager").AddComponent<UIManager>();
			return m_instance;
		}
	}

	private void Awake()
	{
		if (m_instance == null) m_instance = this;
	}

	/// <summary>Mouse button 0 down sends PRESS to the control under the pointer (ray cast from the main camera), a move while held DRAG, letting go RELEASE.</summary>
	private void Update()
	{
		Camera cam = Camera.main;
		if (blockInput || cam == null) return;
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.devicePos = Input.mousePosition;
		Physics.Raycast(cam.ScreenPointToRay(ptr.devicePos), out ptr.hitInfo, Mathf.Infinity, -1);
		if (Input.GetMouseButtonDown(0)) { ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS; m_pressed = ptr.hitInfo.collider != null ? ptr.hitInfo.collider.GetComponent<AutoSpriteControlBase>() : null; }
		else if (Input.GetMouseButtonUp(0)) ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		else if (Input.GetMouseButton(0) && ptr.devicePos != m_v3Last) ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		else return;
		m_v3Last = ptr.devicePos;
		if (m_pressed != null) m_pressed.OnInput(ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) m_pressed = null;
	}

	public bool DidAnyPointerHitUI() { return false; }
	public void UnlockInput() { }
}
