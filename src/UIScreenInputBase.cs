/*
 * Base for one on-screen driving control whose layout the player can move, scale and lock, and
 * which saves that layout in PlayerPrefs. Awake finds the drag button and the named child parts,
 * then calls init so subclasses can set the save key before loadSettings runs a short time after
 * Start. The Active, Editable, Enabled and Locked setters work as a chain: Active reapplies
 * Editable, Locked sets Editable, and Editable sets Enabled to its opposite, so edit mode turns
 * the real input off. An object named ScreenBrake skips the edit icons and has the collider rule
 * reversed.
 */
using UnityEngine;

public class UIScreenInputBase : MonoBehaviour
{
    /// <summary>
    /// Any type other than NONE also loads, saves and resets the parent transform under keys that
    /// contain "Parent".
    /// </summary>
    public enum EButtonType
    {
        NONE,
        LEFT_OR_THROTTLE,
        RIGHT_OR_BRAKE
    }

    public EButtonType ButtonType = EButtonType.NONE;

    bool m_bEditable;
    /// <summary>
    /// Shows or hides the drag sprite and, except on ScreenBrake, the move, scale and lock
    /// children, then disables the input while editing.
    /// </summary>
    public bool Editable
    {
        get
        {
            return m_bEditable;
        }
        set
        {
            m_bEditable = value;

            m_btnThisDrag.renderer.enabled = m_bEditable;

            if (name != "ScreenBrake")
            {
                if (m_psMoveIcon != null)
                {
                    m_psMoveIcon.gameObject.SetActive(m_bEditable);
                }

                if (m_btnScale != null)
                {
                    m_btnScale.gameObject.SetActive(m_bEditable);
                }

                if (m_btnLock != null)
                {
                    m_btnLock.gameObject.SetActive(m_bEditable);
                }
            }

            Enabled = !m_bEditable;
        }
    }

    bool m_bActive;
    /// <summary>
    /// Setting Editable to itself reapplies edit visibility to the object that has just been shown
    /// or hidden.
    /// </summary>
    public bool Active
    {
        get
        {
            return m_bActive;
        }
        set
        {
            m_bActive = value;
            
            m_btnThisDrag.gameObject.SetActive(m_bActive);
            Editable = Editable;
        }
    }

    bool m_bEnabled;
    /// <summary>
    /// Outside ScreenBrake the drag collider is on only when the input is off, so it can be dragged
    /// in edit mode without catching driving touches. The input child is used if present, otherwise
    /// the joystick.
    /// </summary>
    public bool Enabled
    {
        get
        {
            return m_bEnabled;
        }
        set
        {
            m_bEnabled = value;

            if (name != "ScreenBrake")
            {
                m_btnThisDrag.collider.enabled = !m_bEnabled;
            }
            else
            {
                m_btnThisDrag.collider.enabled = m_bEnabled;
            }

            if (m_ascbInputObj != null)
            {
                m_ascbInputObj.controlIsEnabled = m_bEnabled;
            }
            else if (m_uiJoystick != null)
            {
                m_uiJoystick.Enabled = m_bEnabled;
            }
        }
    }

    bool m_bLocked;
    /// <summary>
    /// Locking disables dragging and leaves edit mode; the lock button shows state 0 when locked
    /// and state 1 when unlocked.
    /// </summary>
    public bool Locked
    {
        get
        {
            return m_bLocked;
        }
        set
        {
            m_bLocked = value;

            m_btnThisDrag.controlIsEnabled = !m_bLocked;
            Editable = !m_bLocked;

            if (m_btnLock != null)
            {
                m_btnLock.SetState(m_bLocked ? 0 : 1);
            }
        }
    }

    protected string m_strSave;

    protected UIButton m_btnThisDrag;
    protected UIButton m_btnScale;
    protected UIStateToggleBtn m_btnLock;

    public UIButton BtnScale
    {
        get { return m_btnScale; }
    }
    public UIStateToggleBtn BtnLock
    {
        get { return m_btnLock; }
    }

    protected PackedSprite m_psMoveIcon;

    protected AutoSpriteControlBase m_ascbInputObj;

    protected UIJoystick m_uiJoystick;

    protected Transform m_trThis;
    Vector3 m_v3DefaultLocalPos;
    Vector3 m_v3DefaultLocalScale;
    Vector3 m_v3DefaultParentLocalPos;
    Vector3 m_v3DefaultParentLocalScale;

    /// <summary>
    /// Needs a parent transform, since its default position and scale are read here. The children
    /// are matched by exact name, and an Input child without AutoSpriteControlBase is treated as a
    /// UIJoystick.
    /// </summary>
    void Awake()
    {
        m_btnThisDrag = gameObject.GetComponent<UIButton>();
        m_trThis = transform;

        m_v3DefaultLocalPos = m_trThis.localPosition;
        m_v3DefaultLocalScale = m_trThis.localScale;

        m_v3DefaultParentLocalPos = m_trThis.parent.localPosition;
        m_v3DefaultParentLocalScale = m_trThis.parent.localScale;

        for (int i = 0; i < m_trThis.childCount; ++i)
        {
            Transform child = m_btnThisDrag.transform.GetChild(i);

            if (child.name == "ScaleButton")
            {
                m_btnScale = child.GetComponent<UIButton>();
            }
            else if (child.name == "MoveIcon")
            {
                m_psMoveIcon = child.GetComponent<PackedSprite>();
            }
            else if (child.name == "Input")
            {
                m_ascbInputObj = child.GetComponent<AutoSpriteControlBase>();
                
                if(m_ascbInputObj == null)
                {
                    m_uiJoystick = child.GetComponent<UIJoystick>();
                }
            }
            else if (child.name == "LockButton")
            {
                m_btnLock = child.GetComponent<UIStateToggleBtn>();
            }
        }

        // Runs after the children are found, so subclasses can rely on them in init.
        init();
    }

    protected virtual void init()
    {

    }

    void Start()
    {
        // Settings are loaded 0.1 seconds after Start instead of at once.
        Invoke("startLoad", 0.1f);
    }

    void startLoad()
    {
        loadSettings();
    }

    protected virtual void loadSettings()
    {
        // Keys join a prefix, m_strSave and the button type; a steering control with type NONE
        // reads "RAB_UIScale_Steer_NONE". Scale defaults to 0.6, and the position defaults to the
        // current one.
        float scale = PlayerPrefs.GetFloat("RAB_UIScale_" + m_strSave + "_" + ButtonType.ToString(), 0.6f);

        SetScale(scale);

        Vector3 pos = Vector3.zero;

        pos.x = PlayerPrefs.GetFloat("RAB_UIPosX_" + m_strSave + "_" + ButtonType.ToString(), m_trThis.localPosition.x);
        pos.y = PlayerPrefs.GetFloat("RAB_UIPosY_" + m_strSave + "_" + ButtonType.ToString(), m_trThis.localPosition.y);
        pos.z = m_trThis.localPosition.z;

        m_trThis.localPosition = pos;

        if (ButtonType != EButtonType.NONE)
        {
            scale = PlayerPrefs.GetFloat("RAB_UIScale_" + m_strSave + "Parent_" + ButtonType.ToString(), 1.0f);

            SetParentScale(scale);

            pos.x = PlayerPrefs.GetFloat("RAB_UIPosX_" + m_strSave + "Parent_" + ButtonType.ToString(), m_trThis.parent.localPosition.x);
            pos.y = PlayerPrefs.GetFloat("RAB_UIPosY_" + m_strSave + "Parent_" + ButtonType.ToString(), m_trThis.parent.localPosition.y);
            pos.z = m_trThis.parent.localPosition.z;

            m_trThis.parent.localPosition = pos;
        }
    }

    public virtual void SetState(int enumAsInt)
    {

    }

    public virtual void SetScale(float newScale)
    {
        // Scale is kept within 0.2 to 1.2 on x and y, so 1.5 becomes 1.2, while z stays 1.
        newScale = Mathf.Clamp(newScale, 0.2f, 1.2f);

        Vector3 scale = Vector3.one * newScale;
        scale.z = 1.0f;

        m_trThis.localScale = scale;
    }

    public void SetParentScale(float newScale)
    {
        newScale = Mathf.Clamp(newScale, 0.2f, 1.2f);

        Vector3 scale = Vector3.one * newScale;
        scale.z = 1.0f;

        m_trThis.parent.localScale = scale;
    }

    /// <summary>
    /// Sets scale to 0.6 and moves back to the local position taken in Awake, doing the same for
    /// the parent when the type is not NONE.
    /// </summary>
    public void ResetPositionAndScale()
    {
        SetScale(0.6f);
        m_trThis.localPosition = m_v3DefaultLocalPos;

        if (ButtonType != EButtonType.NONE)
        {
            SetParentScale(0.6f);
            m_trThis.parent.localPosition = m_v3DefaultParentLocalPos;
        }
    }
    
    /// <summary>
    /// Inactive controls save nothing. Only the x scale is stored, because SetScale applies one
    /// value to both x and y.
    /// </summary>
    public virtual void SaveSettings()
    {
        if (!Active)
        {
            return;
        }
        
        PlayerPrefs.SetFloat("RAB_UIScale_" + m_strSave + "_" + ButtonType.ToString(), m_trThis.localScale.x);
        PlayerPrefs.SetFloat("RAB_UIPosX_" + m_strSave + "_" + ButtonType.ToString(), m_trThis.localPosition.x);
        PlayerPrefs.SetFloat("RAB_UIPosY_" + m_strSave + "_" + ButtonType.ToString(), m_trThis.localPosition.y);

        if (ButtonType != EButtonType.NONE)
        {
            PlayerPrefs.SetFloat("RAB_UIScale_" + m_strSave + "Parent_" + ButtonType.ToString(), m_trThis.parent.localScale.x);
            PlayerPrefs.SetFloat("RAB_UIPosX_" + m_strSave + "Parent_" + ButtonType.ToString(), m_trThis.parent.localPosition.x);
            PlayerPrefs.SetFloat("RAB_UIPosY_" + m_strSave + "Parent_" + ButtonType.ToString(), m_trThis.parent.localPosition.y);
        }
    }
}
