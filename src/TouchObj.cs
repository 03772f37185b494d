using UnityEngine;

/// <summary>
/// On the number tile and cell prefabs: passes the touched object's name on to GameScene.
/// </summary>
public class TouchObj : MonoBehaviour
{
    public bool isNum = false;      // a number tile, else a cell

    void OnMouseDown()
    {
        if (isNum) GameScene.Inst.NumTouch(gameObject.name);
        else TouchCell();
    }

    // A drag: each cell entered while the mouse is held
    void OnMouseEnter()
    {
        if (!isNum && GameScene.Inst.isMouseDown) TouchCell();
    }

    void TouchCell() {
        if (GameScene.Inst.TouchAllowedState()) GameScene.Inst.TouchIndexes(gameObject.name);
    }
}
