/*
 * Wires this object's UIButton to a two-step confirmation, where the first message box's OK opens
 * a second box and only the second OK runs totalReset. The reset deletes saved level files, resets
 * level data, car unlocks and the selected car, then clears every PlayerPrefs key and resets saved
 * progression.
 */
using UnityEngine;

using System.IO;
using System.Linq;

public class UIBtnResetSettings : MonoBehaviour
{
	void Awake ()
	{
        UIButton btn = gameObject.GetComponent<UIButton>();
        // The button calls onButton by name on this script, so renaming that method breaks the
        // wiring.
        btn.scriptWithMethodToInvoke = this;

        btn.methodToInvoke = "onButton";
		
	}

    void onButton()
    {
        UIMessageBox.ShowMessage("MENU_OPTIONS_MESSAGE_SETTINGS1_HEADER", "MENU_OPTIONS_MESSAGE_SIDE_HEADER", "MENU_OPTIONS_MESSAGE_BTN_OK", "MENU_OPTIONS_MESSAGE_BTN_CANCEL", ()=>
        {
            showSecond();
        }, ()=>{}, true);
    }
    void showSecond()
    {
        UIMessageBox.ShowMessage("MENU_OPTIONS_MESSAGE_SETTINGS2_HEADER", "MENU_OPTIONS_MESSAGE_SIDE_HEADER", "MENU_OPTIONS_MESSAGE_BTN_OK", "MENU_OPTIONS_MESSAGE_BTN_CANCEL", ()=>
        {
            totalReset();
        }, ()=>{}, true);
    }
    void totalReset()
    {
        // Every .bytes file in any subfolder of the level path is deleted, not only the top level.
        Directory.GetFiles(Config.LEVEL_PATH, "*.bytes", SearchOption.AllDirectories).ToList().ForEach(item=>
        {
            File.Delete(item);
        });

        LevelDataManager.ResetLevelData();
        // Each car's unlocked flag goes back to BUnlocked, and the standard car named Rusty Rod
        // becomes the selected car.
        CarData.AllCarData.ToList().ForEach(cd=>
        {
            cd.Unlocked = cd.BUnlocked;
            if(cd.CarType == "Standard" && cd.gameObject.name == "Rusty Rod")
            {
                CarData.SelectedCar = cd;
            }
        });
        PlayerPrefs.DeleteAll();

        SaveGame.Instance.ResetProgression();
    }
}
