/*
 * Stops drag-and-drop controls from doing their own drop handling by marking every drag as already
 * handled. On Awake it collects all AutoSpriteControlBase objects in the scene that are draggable,
 * then marks each one that is being dragged on every frame. Outside the ConfigControls scene the
 * component disables itself.
 */
using UnityEngine;
using System.Linq;

public class UIDragArea : MonoBehaviour
{
    [SerializeField]
    AutoSpriteControlBase[] m_arrDragables;
    
    void Awake()
    {
        m_arrDragables = FindSceneObjectsOfType(typeof(AutoSpriteControlBase)) as AutoSpriteControlBase[];

        // Only controls with IsDraggable set are kept; the list is built once and not refreshed
        // later.
        m_arrDragables = m_arrDragables.Where(obj => obj.IsDraggable).ToArray();
    }

    void Update()
    {
        if (m_arrDragables == null ||
            m_arrDragables.Length == 0)
        {
            return;
        }

        // An empty or null list returns before this check, so the component only disables itself
        // when it has draggables.
        if (Application.loadedLevelName != "ConfigControls")
        {
            this.enabled = false;
            return;
        }

        foreach (IEZDragDrop dragable in m_arrDragables)
        {
            if (dragable.IsDragging)
            {
                dragable.DropHandled = true;
            }
        }
    }
    
    void OnEZDragDrop(EZDragDropParams parms)
    {
        // Every drag-drop event other than Update marks the dragged object's drop as handled.
        if (parms.evt != EZDragDropEvent.Update)
        {
            ((IEZDragDrop)parms.dragObj).DropHandled = true;
        }
    }
}
