// GUI toolkit stand-in (EZ GUI): pointer info, the controls (buttons, radio and toggle buttons, tabs, slider, text field) and the sprites.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>What a control hands to its input delegates: the event and the control it hit.</summary>
public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, DRAG, RELEASE_OFF }

	public INPUT_EVENT evt;
	public IUIObject targetObj;
	public Vector3 devicePos;
	public RaycastHit hitInfo;
}

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
}

public interface IEZDragDrop
{
	bool IsDragging { get; }
	bool DropHandled { get; set; }
}

public enum EZDragDropEvent { Update }

public struct EZDragDropParams
{
	public EZDragDropEvent evt;
	public IUIObject dragObj;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

/// <summary>
/// Base of every control. Input comes in through OnInput (Tap sends a whole tap): the input
/// delegates run first, then, when the event is whenToInvoke, the control's own action and
/// scriptWithMethodToInvoke.methodToInvoke, called by name like MonoBehaviour.Invoke.
/// </summary>
[RequireComponent(typeof(MeshRenderer), typeof(BoxCollider))]
public abstract class AutoSpriteControlBase : MonoBehaviour, IUIObject, IEZDragDrop
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public bool controlIsEnabled = true;
	public bool IsDraggable;
	public float width;
	public float height;
	public Vector3 offset;
	public Color Color = Color.white;

	private string m_text = "";
	private SpriteText m_spriteText;
	private EZInputDelegate m_inputDelegate;
	private Rect m_uvs;
	private bool m_bDragging;
	private Vector3 m_v3DragStart, m_v3Grab;
	protected int m_iState;

	/// <summary>The control's text; it is shown by the control's SpriteText when it has one.</summary>
	public virtual string Text
	{
		get { return m_text; }
		set { m_text = value; if (m_spriteText != null) m_spriteText.Text = value; }
	}

	/// <summary>The text sprite of the control, made as a child object on first use.</summary>
	public SpriteText spriteText
	{
		get
		{
			if (m_spriteText == null)
			{
				GameObject go = new GameObject("text");
				go.transform.parent = transform;
				m_spriteText = go.AddComponent<SpriteText>();
				m_spriteText.Text = m_text;
			}
			return m_spriteText;
		}
	}

	public Camera RenderCamera { get { return Camera.main; } }
	public bool IsDragging { get { return m_bDragging; } }
	public bool DropHandled { get; set; }

	public void SetColor(Color c) { Color = c; }
	public virtual void SetState(int s) { m_iState = s; }
	public Rect GetUVs() { return m_uvs; }
	public void SetUVs(Rect uvs) { m_uvs = uvs; }
	public void UpdateUVs() { }
	public void UpdateCamera() { }

	public void SetInputDelegate(EZInputDelegate del) { m_inputDelegate = del; }
	public void AddInputDelegate(EZInputDelegate del) { m_inputDelegate += del; }
	public void RemoveInputDelegate(EZInputDelegate del) { m_inputDelegate -= del; }

	/// <summary>False while the control is disabled or its object is inactive: it then ignores input.</summary>
	public virtual bool AcceptsInput { get { return controlIsEnabled && gameObject.activeInHierarchy; } }

	/// <summary>A tap with the pointer, as the player's finger gives it: PRESS, then TAP on release. A disabled collider takes no taps.</summary>
	public void Tap()
	{
		if (collider != null && !collider.enabled) return;
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		OnInput(ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		OnInput(ptr);
	}

	public void OnInput(POINTER_INFO ptr)
	{
		if (!AcceptsInput) return;
		if (ptr.targetObj == null) ptr.targetObj = this;
		if (IsDraggable) Drag(ptr);
		if (m_inputDelegate != null) m_inputDelegate(ref ptr);
		if (ptr.evt == whenToInvoke)
		{
			Triggered();
			InvokeByName(scriptWithMethodToInvoke, methodToInvoke);
		}
	}

	/// <summary>A draggable control follows the pointer from PRESS on; let go, it stays only where the drop was handled (DropHandled), else it goes back.</summary>
	private void Drag(POINTER_INFO ptr)
	{
		Vector3 p = RenderCamera.ScreenToWorldPoint(ptr.devicePos);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) { m_bDragging = true; DropHandled = false; m_v3DragStart = transform.position; m_v3Grab = m_v3DragStart - p; }
		else if (!m_bDragging) return;
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG) transform.position = p + m_v3Grab;
		else { m_bDragging = false; if (!DropHandled) transform.position = m_v3DragStart; }
	}

	/// <summary>The control's own action on its whenToInvoke event, before methodToInvoke.</summary>
	protected virtual void Triggered() { }

	/// <summary>Calls a parameterless method of any access by name, as MonoBehaviour.Invoke finds it.</summary>
	protected static void InvokeByName(MonoBehaviour target, string method)
	{
		if (target == null || string.IsNullOrEmpty(method)) return;
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			try { m.Invoke(target, null); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			return;
		}
		Debug.LogWarning("Trying to Invoke method " + target.GetType().Name + "." + method + " couldn't be called.");
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, DISABLED }

	public CONTROL_STATE controlState = CONTROL_STATE.NORMAL;

	public void SetControlState(CONTROL_STATE s) { controlState = s; m_iState = (int)s; }

	public override bool AcceptsInput { get { return controlState != CONTROL_STATE.DISABLED && base.AcceptsInput; } }
}

/// <summary>A button that brings in the panel named <c>panel</c> of <c>panelManager</c>, or dismisses its current panel, when it is triggered.</summary>
public class UIBtnChangePanel : UIButton
{
	public enum ChangeType { BringIn, Dismiss }

	public UIPanelManager panelManager;
	public string panel;
	public ChangeType changeType;

	protected override void Triggered()
	{
		if (panelManager == null) return;
		if (changeType == ChangeType.Dismiss) panelManager.Dismiss();
		else if (!string.IsNullOrEmpty(panel)) panelManager.BringIn(panel);
	}
}

/// <summary>Radio button: setting Value true clears the other radio buttons of its group (under the same parent, or with the same radioGroup number); a tap sets it true.</summary>
public class UIRadioBtn : AutoSpriteControlBase
{
	/// <summary>The group across parents (inspector value); 0 groups the buttons under the same parent.</summary>
	public int radioGroup;
	private bool m_bValue;

	public bool Value
	{
		get { return m_bValue; }
		set
		{
			m_bValue = value;
			Transform parent = transform.parent;
			if (!value || parent == null) return;
			if (radioGroup != 0)
			{
				foreach (UIRadioBtn other in FindObjectsOfType(typeof(UIRadioBtn)))
					if (other.radioGroup == radioGroup && other != this) other.m_bValue = false;
				return;
			}
			for (int i = 0; i < parent.childCount; i++)
			{
				UIRadioBtn other = parent.GetChild(i).GetComponent<UIRadioBtn>();
				if (other != null && other != this) other.m_bValue = false;
			}
		}
	}

	protected override void Triggered() { Value = true; }
}

/// <summary>Tab: a tap toggles Value (and turns off its sibling tabs); a wired panel is brought in or dismissed with it.</summary>
public class UIPanelTab : AutoSpriteControlBase
{
	/// <summary>The panel the tab shows (inspector wiring).</summary>
	public UIPanelBase panel;
	private bool m_bValue;

	public bool Value
	{
		get { return m_bValue; }
		set
		{
			m_bValue = value;
			if (panel == null) return;
			if (value) panel.BringIn(); else panel.Dismiss();
		}
	}

	/// <summary>A tap toggles the tab; tabs under one parent are one radio group, so a tab tapped on lets the others go.</summary>
	protected override void Triggered()
	{
		Value = !m_bValue;
		if (!m_bValue || transform.parent == null) return;
		foreach (Transform t in transform.parent)
		{
			UIPanelTab other = t.GetComponent<UIPanelTab>();
			if (other != null && other != this && other.m_bValue) other.Value = false;
		}
	}
}

/// <summary>Toggle through named states; a tap advances to the next state (wrapping) before methodToInvoke runs.</summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
	/// <summary>The names of the states (inspector wiring); StateName is the current one.</summary>
	public string[] stateNames = { "False", "True" };
	/// <summary>The label shown per state; <c>["]</c> keeps the text as it is.</summary>
	public string[] stateLabels = new string[0];

	public string StateName { get { return m_iState >= 0 && m_iState < stateNames.Length ? stateNames[m_iState] : null; } }

	public override void SetState(int s)
	{
		m_iState = s;
		if (s >= 0 && s < stateLabels.Length && stateLabels[s] != "[\"]") Text = stateLabels[s];
	}

	public void SetToggleState(int s, bool suppressTransition = false) { SetState(s); }

	public void SetToggleState(string stateName, bool suppressTransition = false)
	{
		int i = Array.IndexOf(stateNames, stateName);
		if (i >= 0) SetState(i);
		else Debug.LogWarning("Toggle " + name + " has no state " + stateName);
	}

	protected override void Triggered()
	{
		if (stateNames.Length > 0) SetState((m_iState + 1) % stateNames.Length);
	}
}

/// <summary>Slider holding a Value in 0..1; from its Start (which sets defaultValue) a change of Value calls the value-changed delegates.</summary>
public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	private float m_fValue;
	private EZValueChangedDelegate m_changed;

	public float Value
	{
		get { return m_fValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == m_fValue) return;
			m_fValue = v;
			if (m_started && m_changed != null) m_changed(this);
		}
	}

	private void Start() { m_fValue = -1f; Value = defaultValue; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changed = del; }
	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changed -= del; }
}

/// <summary>Text field; Type is its keyboard: the typed text replaces the content after the validation delegates filter it.</summary>
public class UITextField : AutoSpriteControlBase
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertion);

	private ValidationDelegate m_validation;

	public void SetValidationDelegate(ValidationDelegate del) { m_validation = del; }
	public void AddValidationDelegate(ValidationDelegate del) { m_validation += del; }

	public void Type(string text)
	{
		if (!AcceptsInput) return;
		int insertion = text.Length;
		if (m_validation != null)
		{
			foreach (ValidationDelegate del in m_validation.GetInvocationList()) text = del(this, text, ref insertion);
		}
		Text = text;
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
	public string Text = "";
	public Color Color = Color.white;

	public void SetColor(Color c) { Color = c; }
}

[RequireComponent(typeof(MeshRenderer))]
public class PackedSprite : MonoBehaviour
{
	public Color Color = Color.white;
}
