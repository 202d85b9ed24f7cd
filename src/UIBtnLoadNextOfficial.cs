/*
 * Selects the official level after the current one, sets it to load, tears down any running level,
 * then runs the base scene-load action.
 */
using System.Linq;

public class UIBtnLoadNextOfficial : UIBtnLoadSceneGalvomex {

    public UIBtnLoadNextOfficial() {

    }

    public override void DoAction() {
        LevelData[] officialLevels = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false);
        // A missing match gives -1, selecting the first official level; on the last level the
        // selection is unchanged.
        int index = officialLevels.ToList().FindIndex(dat => dat.Name == LevelDataManager.SelectedLevelData.Name);
        if (index + 1 < officialLevels.Length) {
            LevelData nextData = officialLevels[index + 1];
            LevelDataManager.SelectedLevelData = nextData;
            Level.LevelToLoadPath = nextData.FilePath;
            UnityEngine.Debug.Log(nextData.Name);
        }

        if (Level.Instance != null) {
            Level.Instance.Destroy();
        }
        base.DoAction();
    }
}
