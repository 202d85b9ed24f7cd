/*
 * Hooks its own UIButton to show a confirmation message box; confirming clears the level data
 * cache, and cancelling does nothing.
 */
using UnityEngine;

public class UIBtnClearCache : MonoBehaviour 
{
    private void Awake()
    {
        UIButton btn = gameObject.GetComponent<UIButton>();
        
        btn.scriptWithMethodToInvoke = this;
        btn.methodToInvoke = "onButton";
    }

    private void onButton()
    {
        UIMessageBox.ShowMessage("MENU_OPTIONS_MESSAGE_CACHE_HEADER", "MENU_OPTIONS_MESSAGE_SIDE_HEADER", "MENU_OPTIONS_MESSAGE_BTN_OK", "MENU_OPTIONS_MESSAGE_BTN_CANCEL", () => { LevelDataManager.ClearCache(); }, () => { }, true);
    }
}
