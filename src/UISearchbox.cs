/*
 * Provides a search field, a go button and a row of radio filters, with placeholder text shown
 * only while the field is empty. Filter indices are mapped to sort strings through SetSortFilter.
 * Subclasses override OnButtonGo and Enable to act on the query.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISearchbox : MonoBehaviour
{
    [SerializeField]
    protected UITextField m_tfSearch;
    [SerializeField]
    protected UIButton m_btnGo;
    [SerializeField]
    protected UIRadioBtn[] m_arrSearchFilters;

    protected Dictionary<int, string> m_dictSortMapping;

    private SpriteText m_stGrayText;

    public string SearchText
    {
        get { return m_tfSearch.Text; }
        set { m_tfSearch.Text = value; }
    }

    public int SelectedSortID
    {
        get 
        { 
            // Returns the index of the first selected filter, or -1 when none is selected.
            for (int i = 0; i < m_arrSearchFilters.Length; ++i)
            {
                if (m_arrSearchFilters[i].Value)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    public string SelectedSortString
    {
        get
        {
            int id = -1;

            // This loop keeps scanning, so if several filters report selected, the last one wins.
            for (int i = 0; i < m_arrSearchFilters.Length; ++i)
            {
                if (m_arrSearchFilters[i].Value)
                {
                    id = i;
                }
            }

            string str;
            // No selection (-1) or an unmapped index yields an empty string. The dictionary is
            // created in SetSortFilter, so that must have run at least once.
            if (m_dictSortMapping.TryGetValue(id, out str))
            {
                return str;
            }

            return string.Empty;
        }
    }

    private void OnEnable()
    {
        if (m_stGrayText == null)
        {
            // The placeholder child is found by name once and then cached.
            m_stGrayText = m_tfSearch.transform.FindChild("grayed_text").GetComponent<SpriteText>();
        }

        m_btnGo.scriptWithMethodToInvoke = this;
        // The button calls OnButtonGo by name on this component.
        m_btnGo.methodToInvoke = "OnButtonGo";
    }

    private void FixedUpdate()
    {
        // The placeholder is toggled only when its state differs from what the text requires.
        if (!string.IsNullOrEmpty(m_tfSearch.Text) && m_stGrayText.gameObject.activeSelf)
        {
            m_stGrayText.gameObject.SetActive(false);
        }
        else if (string.IsNullOrEmpty(m_tfSearch.Text) && !m_stGrayText.gameObject.activeSelf)
        {
            m_stGrayText.gameObject.SetActive(true);
        }
    }

    public virtual void Enable(bool enable)
    {
        m_tfSearch.gameObject.SetActive(enable);
        m_btnGo.gameObject.SetActive(enable);

        foreach(var filter in m_arrSearchFilters)
        {
            filter.gameObject.SetActive(enable);
        }
    }

    public void SetSortFilter(int btnID, string filter)
    {
        if (m_dictSortMapping == null)
        {
            m_dictSortMapping = new Dictionary<int, string>();
        }

        // Because this uses indexer assignment, registering the same button ID again replaces its
        // sort string.
        m_dictSortMapping[btnID] = filter;
    }

    protected virtual void OnButtonGo()
    {

    }
}
