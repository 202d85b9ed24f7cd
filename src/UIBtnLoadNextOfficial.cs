using System.Linq;

public class UIBtnLoadNextOfficial : UIBtnLoadSceneGalvomex {

    public UIBtnLoadNextOfficial() {

    }

    public override void DoAction() {
        LevelData[] lvlDatas = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false);
        // If the selected level is not in the list, index is -1 and the first official level is
        // chosen. On the last level nothing new is selected.
        int index = lvlDatas.ToList().FindIndex(dat => dat.Name == LevelDataManager.SelectedLevelData.Name);
        if (index + 1 < lvlDatas.Length) {
            LevelData selectNextData = lvlDatas[index + 1];
            LevelDataManager.SelectedLevelData = selectNextData;
            Level.LevelToLoadPath = selectNextData.FilePath;
            UnityEngine.Debug.Log(selectNextData.Name);
        }

        // The current level is destroyed before the base class loads the scene.
        if (Level.Instance != null) {
            Level.Instance.Destroy();
        }
        base.DoAction();
    }
}
