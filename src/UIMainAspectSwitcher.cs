/*
 * On awake, picks one of three main-menu layouts by the main camera's aspect ratio, after hiding
 * the scrollbar child in each layout. Only the 4:3 layout keeps the up and down arrows.
 * FixedUpdate then shows or hides those arrows from the layout's scroll position.
 */
using UnityEngine;

public class UIMainAspectSwitcher : MonoBehaviour {

    [SerializeField] private GameObject m_go16to9;
    [SerializeField] private GameObject m_go4to3;
    [SerializeField] private GameObject m_go16to10;
    [SerializeField] private UIScrollList m_scrollList4to3;
    [SerializeField] private GameObject m_goArrowUp;
    [SerializeField] private GameObject m_goArrowDown;

    void Awake() {
        Transform scroll16to9 = m_go16to9.transform.FindChild("02b_Scrollbar");
        if (scroll16to9 != null) {
            scroll16to9.gameObject.SetActive(false);
        }        
        Transform scroll4to3 = m_go4to3.transform.FindChild("02b_Scrollbar");
        if (scroll4to3 != null) {
            scroll4to3.gameObject.SetActive(false);
        }
        Transform scroll16to10 = m_go16to10.transform.FindChild("02b_Scrollbar");
        if (scroll16to10 != null) {
            scroll16to10.gameObject.SetActive(false);
        }

        // An aspect of 1.7 or more (16:9 is about 1.78) gets the 16:9 layout. From 1.5 up (16:10
        // is 1.6, minus a 0.1 margin) gets the 16:10 layout. Anything narrower, such as 4:3 at
        // about 1.33, gets the 4:3 layout.
        if (Camera.mainCamera.aspect >= 1.7f) {
            m_go16to9.SetActive(true);
            m_go16to10.SetActive(false);
            m_go4to3.SetActive(false);
            m_goArrowUp.SetActive(false);
            m_goArrowDown.SetActive(false);
        } else if (Camera.mainCamera.aspect >= (16.0f / 10.0f) - 0.1f) {
            m_go16to9.SetActive(false);
            m_go16to10.SetActive(true);
            m_go4to3.SetActive(false);
            m_goArrowUp.SetActive(false);
            m_goArrowDown.SetActive(false);
        } else {
            // 4 to 3
            m_go16to9.SetActive(false);
            m_go16to10.SetActive(false);
            m_go4to3.SetActive(true);
        }
    }

    void FixedUpdate() {
        if (!m_go4to3.activeSelf) {
            return;
        }
        
        // The up arrow shows once the list is scrolled past 0.3, and the down arrow shows while it
        // is below 0.7. At 0.5 both show.
        bool bEnable = m_scrollList4to3.ScrollPosition > 0.3f;
        if (m_goArrowUp.activeInHierarchy != bEnable) {
            m_goArrowUp.SetActive(bEnable);
        }

        bEnable = m_scrollList4to3.ScrollPosition < 0.7f;
        if (m_goArrowDown.activeInHierarchy != bEnable) {
            m_goArrowDown.SetActive(bEnable);
        }
    }
}
