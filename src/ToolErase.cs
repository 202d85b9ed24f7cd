using UnityEngine;

/// <summary>
/// Tool Behaviour, to earse a map or object.
/// </summary>
public class ToolErase : ToolBase
{
    #region OVERRIDE
    public override void Init()
    {
        // Erase has no paint or fill choice and shows no settings.
        m_bPaintTypeEnabled = false;
        UISettings.Instance.DismissAll();
        base.Init();
    }
    /// <summary>
    /// A null tile means the painted cell is cleared.
    /// </summary>
    protected override Tile getTile()
    {
        return null;
    }
    #endregion //OVERRIDE


}
