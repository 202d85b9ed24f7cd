using UnityEngine;

/// <summary>
/// Tool Behaviour, to pick a tile.
/// </summary>
public class ToolPick : ToolBase
{
    #region OVERRIDE
    public override void Init()
    {
        // Pick shows no settings and does not start an undo state.
        m_bPaintTypeEnabled = false;
        UISettings.Instance.DismissAll();
        base.Init();
    }
    public override void UseTool( Vector2 hitPoint )
    {
        // Overrides UseTool completely, so settings are not saved and no undo state is started.
        LevelEditor.Instance.UseToolPick( hitPoint );
    }
    #endregion //OVERRIDE
}
