/*
 * Generates random boards, solves each with the added AStarSolver and records its shortest
 * solution length. With loadFormMovesArray set, a coroutine fills one board per entry of moves
 * whose length equals that entry, then logs them all as JSON. levelBoards keeps the hash of every
 * board tried, so no layout is solved twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PackMaker : MonoBehaviour
{
	public int packNumber;
	
	public int width = 3;
	public int height = 3;
	public int numberOfPawns = 3;
	public int numberOfColors = 1;
	public int minBlocks = 2;
	public int maxBlocks = 4;
	
	public int numberOfLevels = 100;
	public int minMoves = 3;
	public int maxMoves = 30;
	
	public int boardVariations = 0; // count all boards that were tried
	public int maxPossibleMoves = 0;
	
	public bool loadFormMovesArray;
	public int[] moves;
	
	Board[] boards;
	
	LevelPack levelPack;
	List<string> levelBoards;
	AStarSolver solver;
	
	void Start()
	{
		levelPack = new LevelPack( packNumber, width, height, numberOfPawns, numberOfColors, minBlocks, maxBlocks, numberOfLevels );
		solver = gameObject.AddComponent<AStarSolver>();
		levelBoards = new List<string>();
		
		if( loadFormMovesArray )
			StartCoroutine( GenerateLevelsFromMovesArray() );
	}
	
	IEnumerator GenerateLevelsFromMovesArray()
	{
		boards = new Board[ moves.Length ];
		
			
		int iterations = 0;
		// Ends only once every slot holds a board, so each entry of moves must be a length
		// MakeLevel can return; done is seen one pass after the last slot fills.
		while( true )
		{
			Board board = MakeLevel( minMoves, maxMoves );
			
			if( board == null )
			{
				yield return true;
				continue;
			}
			
			bool done = true;
			for( int i = 0; i < moves.Length; i++ )
			{
				if( boards[ i ] != null )
					continue;
				
				done = false;
				
				// Takes the first empty slot that asks for this length; with moves {5, 5, 8}, two
				// 5-move boards fill slots 0 and 1.
				if( moves[ i ] == board.minMoves )
				{
					moves[ i ] = 0;
					boards[ i ] = board;
					yield return true;
					break;
				}
			}
			
			if( iterations++ % 100 == 0 )
				yield return true;
			
			if( done )
				break;
		}
		
		CreateFile();
		
		Debug.Log( "Generated " + moves.Length + " boards" );
		
		yield return true;
	}
	
	void CreateFile()
	{
		ArrayList list = new ArrayList();
		
		foreach( Board board in boards )
		{
			if( board == null )
				continue;
			
			list.Add( board.ToHashtable() );
		}
		
		string json = MiniJSON.jsonEncode( list );
		Debug.Log( json );
	}
	
	Board MakeLevel( int minSteps, int maxSteps)
	{
		int maxIteration = 1000;
		while( maxIteration-- > 0 )
		{
			// The integer Random.Range excludes numberOfBlocksMax.
			Board board = new Board( levelPack.width, levelPack.height, levelPack.numberOfPawns, levelPack.numberOfColors, Random.Range( levelPack.numberOfBlocksMin, levelPack.numberOfBlocksMax ) );
			board.SetupNewRandom();
			
			string hashKey = board.HashKey();
			
			if( levelBoards.Contains( hashKey ) )
				continue;
			
			levelBoards.Add( hashKey );
			boardVariations++;
			
			solver.Solve( board );
			
			board.minMoves = solver.solution.Count;
			maxPossibleMoves = Mathf.Max( maxPossibleMoves, board.minMoves );
			// Kept only if minSteps <= length <= maxSteps; with minSteps 3, a 2-move board clamps
			// to 3 and is skipped.
			if( Mathf.Clamp( solver.solution.Count, minSteps, maxSteps ) != solver.solution.Count )
				continue;
			
			return board;
		}
		
		return null;
	}
}
