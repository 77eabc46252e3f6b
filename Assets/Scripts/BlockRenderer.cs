/*
 * Draws a block over its board cell, removing each side wall whose neighbour cell is blocked, and
 * slides it into place when the board is shown. ShowBoard runs a coroutine that waits for block to
 * be set, starts the block one board-width to the left, eases it to its cell, then sets isShowing
 * so Update keeps it there and names it once.
 */
using UnityEngine;
using System.Collections;

public class BlockRenderer : MonoBehaviour
{
	public BoardRenderer boardRenderer;
	public Block block;

	Transform trans;
	bool nameChanged;
	
	ObjectMapper mapper;
	
	bool isShowing;
	/// <summary>
	/// Set on the first Update that has a block, so the walls are checked only once, even before
	/// the board is shown.
	/// </summary>
	bool wallsHandled;
	
	public void Awake()
	{
		trans = transform;
		mapper = new ObjectMapper();
		mapper.MapAll( gameObject );
	}
	
	public void Update()
	{
		if( block == null )
			return;
		
		UpdateWalls();
		
		if( !isShowing )
			return;
		trans.localPosition = new Vector3( block.cell.x + 0.5f, -block.cell.y - 0.5f, -1.4f );
		
		if( !nameChanged )
		{
			if( block != null && block.cell != null )
			{
				gameObject.name = "Block " + block.cell.x + "_" + block.cell.y;
				nameChanged = true;
			}
		}
	}
	
	void UpdateWalls()
	{
		if( wallsHandled )
			return;
		
		wallsHandled = true;
		
		Cell neighbourUp = block.cell.board.GetNeighbourUp( block.cell );
		if( neighbourUp != null && neighbourUp.IsBlocked() )
			Destroy( mapper.gameObjects[ "Up" ] );
		
		Cell neighbourDown = block.cell.board.GetNeighbourDown( block.cell );
		if( neighbourDown != null && neighbourDown.IsBlocked() )
			Destroy( mapper.gameObjects[ "Down" ] );
		
		Cell neighbourLeft = block.cell.board.GetNeighbourLeft( block.cell );
		if( neighbourLeft != null && neighbourLeft.IsBlocked() )
			Destroy( mapper.gameObjects[ "Left" ] );
		
		Cell neighbourRight = block.cell.board.GetNeighbourRight( block.cell );
		if( neighbourRight != null && neighbourRight.IsBlocked() )
			Destroy( mapper.gameObjects[ "Right" ] );
	}
	
	public void ShowBoard()
	{
		StartCoroutine( DoShowBoard() );
	}
	
	IEnumerator DoShowBoard()
	{
		while( block == null )
			yield return true;
		
		// With x 2 and y 3 on a width-5 board, the block starts at (-2.5, -3.5) and heads for
		// (2.5, -3.5).
		trans.localPosition = new Vector3( block.cell.x + 0.5f - block.cell.board.width, -block.cell.y - 0.5f, -1.4f );
		
		Vector3 goalPosition = new Vector3( block.cell.x + 0.5f, -block.cell.y - 0.5f, -1.4f );
		while( true )
		{
			trans.localPosition = Vector3.Lerp( trans.localPosition, goalPosition, Time.deltaTime * 20 );
		
			if( trans.localPosition == goalPosition )
				break;
			
			yield return new WaitForEndOfFrame();
		}
		
		isShowing = true;
	}
}
