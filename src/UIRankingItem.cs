/*
 * Represents one leaderboard row. Awake finds the rank, name and time texts by child name and
 * routes the row's own button to the Pressed delegate. The setters write straight to those texts
 * and skip any that were not found. The controller reassigns Pressed each time it fills the row.
 */
using System;
using System.Globalization;
using UnityEngine;

public class UIRankingItem : MonoBehaviour
{
    #region MEMBERS

    private SpriteText m_stName;
    private SpriteText m_stRank;
    private SpriteText m_stTime;
    private UIButton m_btnItem;

    #endregion

    #region PROPERTIES

    public string Name
    {
        get
        {
            return m_stName.Text;
        }
        set
        {
            if (m_stName != null)
            {
                m_stName.Text = value;
            }
        }
    }

    /// <summary>
    /// Write-only; tints rank, name and time together.
    /// </summary>
    public Color Color
    {
        set
        {
            if (m_stName != null)
            {
                m_stName.Color = value;
            }

            if (m_stRank != null)
            {
                m_stRank.Color = value;
            }

            if (m_stTime != null)
            {
                m_stTime.Color = value;
            }
        }
    }

    public string Rank
    {
        get
        {
            return m_stRank.Text;
        }
        set
        {
            if (m_stRank != null)
            {
                m_stRank.Text = value;
            }
        }
    }

    public string Time
    {
        get
        {
            return m_stTime.Text;
        }
        set
        {
            if (m_stTime != null)
            {
                float fTime;

                // Parsed with the invariant culture, so "12.5" reads the same under any locale;
                // anything unparseable, including null, shows the placeholder.
                if (Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out fTime))
                {
                    m_stTime.Text = Tools.GetFormattedTimeInMinutes(fTime);
                }
                else
                {
                    m_stTime.Text = "??:??:??";
                }
            }
        }
    }

    public int Id
    {
        get;
        set;
    }

    public Action<UIRankingItem> Pressed = ri => { };

    #endregion
    #region UNITY

    private void Awake()
    {
        // Child names must match exactly; a missing child makes FindChild return null and Awake
        // throw.
        m_stName = transform.FindChild("01_Name").gameObject.GetComponent<SpriteText>();
        m_stRank = transform.FindChild("00_Rank").gameObject.GetComponent<SpriteText>();
        m_stTime = transform.FindChild("02_Time").gameObject.GetComponent<SpriteText>();
        m_btnItem = gameObject.GetComponent<UIButton>();
        m_btnItem.scriptWithMethodToInvoke = this;
        m_btnItem.methodToInvoke = "OnItemPressed";
    }

    #endregion

    #region PUBLIC

    public void Reset()
    {
        // A reset row ignores presses until Pressed is assigned again; Time "0" displays as a
        // formatted zero time.
        Pressed = null;
        Name = string.Empty;
        Rank = "0";
        Time = "0";
        Id = 0;
    }

    #endregion
    #region PROTECTED

    private void OnItemPressed()
    {
        if (Pressed != null)
        {
            Pressed(this);
        }
    }

    #endregion
    #region PRIVATE / INTERNAL

    #endregion
}
