/*
 * Draws a texture rotated by angle around its own center with immediate-mode GUI. It runs in edit
 * mode too, so the rotation is visible there.
 */
using UnityEngine;


[ExecuteInEditMode]
public class RotatableGuiItem : MonoBehaviour 
{
	public Texture2D texture = null;
    public Vector2 size = new Vector2(128, 128);
    public float angle = 0f;

    private Rect rect;
    private Vector2 pivot;
    private Vector2 pos = new Vector2(0,0);

    // Use this for initialization
    void Start()
    {
        UpdateSettings();
    }

    void UpdateSettings()
    {
        pos = new Vector2(transform.localPosition.x, transform.localPosition.y);
        // localPosition is read as GUI pixels and marks the rect's center. A 128x128 item at (500,
        // 300) gets the rect (436, 236, 128, 128).
        rect = new Rect(pos.x - size.x * 0.5f, pos.y - size.y * 0.5f, size.x, size.y);
        pivot = new Vector2(rect.xMin + rect.width * 0.5f, rect.yMin + rect.height * 0.5f);
    }

    void OnGUI()
    {
        // In the editor the rect follows transform and size edits every GUI pass. In builds it
        // stays fixed from Start.
        if (Application.isEditor)
        {
            UpdateSettings();
        }

        Matrix4x4 oldMatrix = GUI.matrix;
        GUIUtility.RotateAroundPivot(angle, pivot);
        GUI.DrawTexture(rect, texture);
        // Restoring the matrix keeps the rotation from affecting later GUI drawing.
        GUI.matrix = oldMatrix;
    }
	
}
