/*
 * Keeps a cell's object at (x, -y) in its parent at depth 10, behind blocks, and names it by its
 * coordinates once.
 */
using UnityEngine;

public class CellRenderer : MonoBehaviour
{
	public BoardRenderer boardRenderer;
	public Cell cell;
	
	Transform trans;
	bool nameChanged;
	
	public void Awake()
	{
		trans = transform;
	}
	
	public void Update()
	{
		if( cell == null )
			return;
		
		trans.localPosition = new Vector3( cell.x, -cell.y, 10 );
		
		if( !nameChanged && cell != null )
		{
			gameObject.name = "Cell " + cell.x + "_" + cell.y;
			nameChanged = true;
		}
	}
}
