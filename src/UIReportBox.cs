/*
 * Handles the report dialog for the selected level. OK with a description sends the report with
 * the chosen category, closes the box and shows a confirmation. OK with an empty description
 * behaves like Cancel.
 */
using System.Linq;
using UnityEngine;

public class UIReportBox : UIMessageBox
{
    #region MEMBERS

    [SerializeField]
    private UIRadioBtn[] m_arrCategories;
    [SerializeField]
    private UITextField m_tfDescription;

    #endregion

    #region UNITY

    #endregion
    #region PUBLIC

    #endregion
    #region PROTECTED

    protected override void onCancel()
    {
        base.onCancel();
    }

    protected override void onOK()
    {
        // An empty description sends no report.
        if (string.IsNullOrEmpty(m_tfDescription.Text))
        {
            onCancel();
            return;
        }

        // Category is the index of the first checked radio button, so button order must match
        // EReportCategories; with none checked it falls back to OTHER.
        int iRadioBtnIndex = m_arrCategories.ToList().FindIndex(btn => btn.Value);

        if (iRadioBtnIndex == -1)
        {
            iRadioBtnIndex = (int)EReportCategories.OTHER;
        }

        MapRequests.ReportTrack(LevelDataManager.SelectedLevelData.Id, LevelDataManager.SelectedLevelData.Hash, (EReportCategories)iRadioBtnIndex, m_tfDescription.Text);

        // The box closes before the confirmation message opens.
        base.onOK();

        // The confirmation's callback is empty, so dismissing it does nothing further.
        UIMessageBox.ShowMessage("INGAME_GAMEOVER_REPORT_HEADER", "INGAME_GAMEOVER_REPORT_SIDE_HEADER", "INGAME_GAMEOVER_REPORT_OK", () => { }, true);
    }

    #endregion
    #region PRIVATE / INTERNAL

    #endregion
}
