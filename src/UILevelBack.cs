/*
 * Turns the UIBtnChangePanel on the same object into a back button whose press clears
 * UILevelSelect.WaitForTransition.
 */
using UnityEngine;

public class UILevelBack : MonoBehaviour
{
    #region MEMBERS

    [SerializeField]
    private bool m_bSetTempToSelected;
    [SerializeField]
    private UILevelSort m_uiLevelSort;

    #endregion

    #region PROPERTIES

    #endregion

    #region UNITY

    private void Awake()
    {
        // GetComponent returns null if the object has no UIBtnChangePanel, and the next line then
        // throws.
        UIBtnChangePanel btn = gameObject.GetComponent<UIBtnChangePanel>();
        btn.scriptWithMethodToInvoke = this;
        btn.methodToInvoke = "onBack";
    }
    #endregion
    #region PUBLIC

    #endregion
    #region PROTECTED

    private void onBack()
    {
        UILevelSelect.WaitForTransition = false;
    }

    #endregion
    #region PRIVATE / INTERNAL

    #endregion
}
