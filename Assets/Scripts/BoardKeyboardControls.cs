/*
 * Turns arrow-key presses into board moves on the attached Game and the R key into a board
 * restart, checked once per frame.
 */
using UnityEngine;
using P31;

public class BoardKeyboardControls : MonoBehaviour
{
    public Game game;

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.LeftArrow))
            game.Move(Board.Movement.Left);
        if(Input.GetKeyDown(KeyCode.RightArrow))
            game.Move(Board.Movement.Right);
        if(Input.GetKeyDown(KeyCode.UpArrow))
            game.Move(Board.Movement.Up);
        if(Input.GetKeyDown(KeyCode.DownArrow))
            game.Move(Board.Movement.Down);

        if(Input.GetKeyDown(KeyCode.R))
            game.RestartBoard();
    }
}
