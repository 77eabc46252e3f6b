/*
 * Turns a press-and-drag of the primary mouse button into a single board move. The move is chosen
 * by the dominant axis of the drag once the drag passes a distance threshold.
 */
using UnityEngine;

public class BoardTouchControls : MonoBehaviour
{
    bool dragging = false;
    Vector3 startDragPosition;
    public Game game;
    float distanceForDrag;

    void Awake()
    {
        Input.multiTouchEnabled = false;

        // With unknown DPI the threshold is 10% of the screen width. Otherwise (0.19 / (width /
        // dpi)) * width reduces to 0.19 * dpi pixels, about 0.19 inches, for example about 61
        // pixels at 320 dpi.
        if(Screen.dpi == 0)
            distanceForDrag = Screen.width * 0.1f;
        else
            distanceForDrag = (0.19f / (Screen.width / Screen.dpi)) * Screen.width;
    }

    bool endOfSwipe = false;

    void Update()
    {
        if(!Input.GetMouseButton(0))
        {
            dragging = false;
            endOfSwipe = false;
            return;
        }
        // endOfSwipe stays set until the button is released, so one press yields at most one move.
        if(endOfSwipe)
            return;

        if(!dragging)
        {
            dragging = true;
            startDragPosition = Input.mousePosition;
            return;
        }
        if(Vector3.Distance(startDragPosition, Input.mousePosition) < distanceForDrag)
            return;

        endOfSwipe = true;

        if(Mathf.Abs(Input.mousePosition.x - startDragPosition.x) > Mathf.Abs(Input.mousePosition.y - startDragPosition.y))
        {
            if(Input.mousePosition.x - startDragPosition.x > 0)
                game.Move(Board.Movement.Right);
            else
                game.Move(Board.Movement.Left);
        }
        else if(Input.mousePosition.y - startDragPosition.y > 0)
            game.Move(Board.Movement.Up);
        else
            game.Move(Board.Movement.Down);
    }
}
