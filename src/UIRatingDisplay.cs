/*
 * Shows a level's rating as text and as up to five heart icons, in full and half steps. Setting
 * Value (0..1) destroys the hearts made for the previous value. It then clones the full or half
 * heart template for each position, stacking them down from a fixed local point. The templates
 * themselves are hidden on enable.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRatingDisplay : MonoBehaviour {

    [SerializeField] private SpriteText m_stRating;

    [SerializeField] private GameObject m_goHeartFull;
    [SerializeField] private GameObject m_goHeartHalf;

    [SerializeField] private float m_fOffsetY = -25.0f;
	[SerializeField] private float m_fOffsetZ = -0.5f;

    private List<GameObject> m_liGameObjects;
    private Transform m_trThis;
    private float m_fValue;

    public string Text {
        get {
            return m_stRating.Text;
        }
        set {
            if (value == "0") { m_stRating.Text = string.Empty; } else { m_stRating.Text = value; }
        }
    }

    public float Value {
        get {
            return m_fValue;
        }
        set {
            // Setting the same value again keeps the existing hearts.
            if (m_fValue == value) { return; }

            m_fValue = value;

            if (m_trThis == null) { m_trThis = transform; }

            if (m_liGameObjects == null) {
                m_liGameObjects = new List<GameObject>();
            } else {
                m_liGameObjects.ForEach((GameObject go) => { Destroy(go); });
                m_liGameObjects.Clear();
            }

            // Scales the value to 0..LEVEL_MAX_RATING and rounds to the nearest half. With a
            // maximum of 5, 0.7 gives 3.5: hearts 1 to 3 are full and heart 4 is half.
            float ratingTemp = Mathf.RoundToInt((m_fValue * Config.LEVEL_MAX_RATING) * 2.0f) / 2.0f;
            // The loop always covers five positions, whatever Config.LEVEL_MAX_RATING is.
            for (int i = 1; i <= 5; i++) {
                if (i <= ratingTemp) {
                    GameObject goFull = Instantiate(m_goHeartFull) as GameObject;
                        goFull.transform.parent	= m_trThis;
						// The first heart sits at (150, -90, 0), and each later heart is shifted
						// by m_fOffsetY in y and m_fOffsetZ in z.
						goFull.transform.localPosition = new Vector3(150, -90 + (m_fOffsetY * (i-1)), (i-1) * m_fOffsetZ);
                        goFull.transform.localScale = Vector3.one;
                        goFull.SetActive(true);
                    m_liGameObjects.Add(goFull);
                } else if (ratingTemp >= i - 0.5f) {
                    GameObject goHalf = Instantiate(m_goHeartHalf) as GameObject;
                        goHalf.transform.parent = m_trThis;
						goHalf.transform.localPosition = new Vector3(150, -90 + (m_fOffsetY * (i-1)), (i-1) * m_fOffsetZ);
                        goHalf.transform.localScale = Vector3.one;
                        goHalf.SetActive(true);
                    m_liGameObjects.Add(goHalf);
                }
            }
        }
    }

    void OnEnable() {
        m_goHeartFull.SetActive(false);
        m_goHeartHalf.SetActive(false);
    }

}
