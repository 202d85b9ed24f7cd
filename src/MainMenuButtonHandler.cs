/*
 * Escape opens a quit confirmation when no message box is showing, and confirming quits the
 * application. Escape while any box is showing closes that box.
 */
using UnityEngine;

public class MainMenuButtonHandler : MonoBehaviour {

	private void Update () {
	    if (!UIMessageBox.CurrentlyDisplayed()) {
	        if (Input.GetKeyDown(KeyCode.Escape)) {
	            UIMessageBox.ShowMessage("MAIN_MESSAGE_QUIT_HEADER", "INGAME_MESSAGE_QUIT_SIDE_HEADER", "INGAME_MESSAGE_QUIT_BTN_OK", "INGAME_MESSAGE_QUIT_BTN_CANCEL", () => Application.Quit(), () => { }, true);
	        }
	    } else if (Input.GetKeyDown(KeyCode.Escape)) {
	        UIMessageBox.CloseMessage();
	    }
    }
}
