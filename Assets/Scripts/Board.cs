/*
 * Models a sliding-pawn puzzle on a width-by-height grid in which each Cell holds a list of Items
 * (pawns, blocks and goals), and every Move shifts all pawns one step the same way. A level comes
 * either from LoadHT, which rebuilds the cells and the pawn, goal and block arrays from the nested
 * Hashtable that ToHashtable writes, or from SetupNewRandom. SetupNewRandom places blocks, packs
 * pawns against an edge, plays random moves and drops same-coloured goals where the pawns end up.
 * Each Cell keeps a snapshot of its items made by SaveInitialState, and Restart puts the pawns
 * back to that snapshot. A goal counts as solved when a pawn of its colour sits in the same cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31;
using System;

public class Board
{
    /// <summary>
    /// The grid is indexed cells[x, y], with x in 0..width-1 and y in 0..height-1.
    /// </summary>
    public int width = 0;
    public int height = 0;
    /// <summary>
    /// LoadHT and the generators size the pawns, goals and blocks arrays from these counts, so the
    /// counts must match what the cells actually hold.
    /// </summary>
    public int numberOfPawns = 0;
    public int numberOfBlocks = 0;
    /// <summary>
    /// Pawn colours are assigned round-robin from 0 up to numberOfColors-1.
    /// </summary>
    public int numberOfColors = 0;
    public int minMoves = 0;
    public Cell[,] cells;
    public Goal[] goals;
    public Pawn[] pawns;
    public Block[] blocks;

    /// <summary>
    /// Write position in pawns used by CreatePawn; callers reset it to 0 before placing a new set
    /// of pawns.
    /// </summary>
    int pawnsCreated = 0;

    bool debug = false;

    /// <summary>
    /// Invoked at the end of each LoadHT, after the initial state has been saved.
    /// </summary>
    public System.Action onLoad;

    /// <summary>
    /// Incremented by every Move call, including calls in which nothing shifted, and never reset
    /// here; RandomizeGoals also raises it while it generates a level.
    /// </summary>
    public int moveId;
    public Movement lastMove;

    /// <summary>
    /// Start has no case in Move, so passing it only updates moveId and lastMove; RandomMovement
    /// never returns it.
    /// </summary>
    public enum Movement
    {
        Left,
        Right,
        Up,
        Down,
        Start,
    }

    public Board()
    {

    }

    public Board(int width, int height, int numberOfPawns, int numberOfColors, int numberOfBlocks)
    {
        this.width = width;
        this.height = height;
        this.numberOfPawns = numberOfPawns;
        this.numberOfColors = numberOfColors;
        this.numberOfBlocks = numberOfBlocks;
    }

    /// <summary>
    /// Makes a deep copy by serialising to a Hashtable and loading it back, so the clone gets new
    /// Item objects. The clone's saved initial state is this board's current layout, and onLoad,
    /// moveId and lastMove are not carried over.
    /// </summary>
    public Board Clone()
    {
        Board board = new Board();
        Hashtable ht = ToHashtable();
        board.LoadHT(ht);
        return board;
    }

    /// <summary>
    /// Rebuilds the board from the layout ToHashtable writes: ht["cells"] is a list of rows by y,
    /// each row a list of cells by x, and each cell a list of item Hashtables. Items are sorted
    /// into the pawns, goals and blocks arrays in row-major scan order, so the counts stored in ht
    /// must agree with the items found.
    /// </summary>
    public bool LoadHT(Hashtable ht)
    {
        width = (int)UVUtil.ToLong(ht["width"]);
        height = (int)UVUtil.ToLong(ht["height"]);
        numberOfPawns = (int)UVUtil.ToLong(ht["numberOfPawns"]);
        numberOfColors = (int)UVUtil.ToLong(ht["numberOfColors"]);
        numberOfBlocks = (int)UVUtil.ToLong(ht["numberOfBlocks"]);

        goals = new Goal[numberOfPawns];
        pawns = new Pawn[numberOfPawns];
        blocks = new Block[numberOfBlocks];

        int goalIndex = 0;
        int pawnIndex = 0;
        int blockIndex = 0;

        cells = new Cell[width, height];
        for(int y = 0; y < height; y++)
        {
            ArrayList cellsY = (ArrayList)((ArrayList)ht["cells"])[y];

            for(int x = 0; x < width; x++)
            {
                cells[x, y] = new Cell(this, x, y, (ArrayList)cellsY[x]);
                if(cells[x, y].items != null)
                {
                    foreach(Item i in cells[x, y].items)
                    {
                        switch(i.itemType)
                        {
                            case Item.ItemType.Pawn:
                                pawns[pawnIndex++] = i as Pawn;
                                break;
                            case Item.ItemType.Goal:
                                goals[goalIndex++] = i as Goal;
                                break;
                            case Item.ItemType.Block:
                                blocks[blockIndex++] = i as Block;
                                break;
                        }
                    }
                }
            }
        }

        // The loaded positions become the state that Restart and InInitialState compare against.
        SaveInitialState();

        if(onLoad != null)
            onLoad();

        return true;
    }

    /// <summary>
    /// Makes up to 10 full attempts, each starting from an empty grid, and returns false if
    /// RandomizeGoals rejects all of them.
    /// </summary>
    public bool SetupNewRandom()
    {
        int count = 10;

        while(count-- > 0)
        {
            InitializeCells();
            GenerateBlocks();
            GeneratePawnsAtInitialPosition();

            if(RandomizeGoals())
                return true;
        }

        return false;
    }

    /// <summary>
    /// The first Cell constructor leaves items null, and the Cell methods treat null as an empty
    /// cell.
    /// </summary>
    void InitializeCells()
    {
        cells = new Cell[width, height];
        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                cells[x, y] = new Cell(this, x, y);
            }
        }
    }

    /// <summary>
    /// Each block tries up to 20 random cells and takes the first one with no pawn, block or goal;
    /// a block that finds none stays in blocks with no cell. Blocks are placed before pawns, so on
    /// a fresh grid only earlier blocks can refuse a spot.
    /// </summary>
    void GenerateBlocks()
    {
        blocks = new Block[numberOfBlocks];
        for(int i = 0; i < numberOfBlocks; i++)
        {
            Block block = new Block();
            blocks[i] = block;
            int count = 20;
            while(count-- > 0)
            {
                int x = UnityEngine.Random.Range(0, width);
                int y = UnityEngine.Random.Range(0, height);
                if(cells[x, y].AddBlock(block))
                    break;
            }
        }
    }

    /// <summary>
    /// Saves the starting pawns and plays 35 to 49 random moves (Random.Range excludes the upper
    /// bound). It then puts a goal of each pawn's colour under that pawn's final cell, moves the
    /// pawns back, and saves again so the snapshot includes the goals. Goals never stop a pawn, so
    /// replaying the same moves from the start reaches every goal. Returns false when the start
    /// already solves the puzzle or when some pawn never left its starting cell.
    /// </summary>
    public bool RandomizeGoals()
    {
        SaveInitialState();

        int times = UnityEngine.Random.Range(35, 50);

        // A pawn counts as moved once it is seen away from its starting cell after any move, even
        // if it later returns there.
        Cell[] oldCells = new Cell[pawns.Length];
        bool[] pawnMoved = new bool[pawns.Length];
        for(int i = 0; i < pawns.Length; i++)
        {
            oldCells[i] = pawns[i].cell;
            pawnMoved[i] = false;
        }

        for(int i = 0; i < times; i++)
        {
            Move(RandomMovement());
            for(int j = 0; j < pawns.Length; j++)
            {
                if(pawnMoved[j])
                    continue;
                if(oldCells[j] != pawns[j].cell)
                {
                    pawnMoved[j] = true;
                }
            }
        }

        // Pawns occupy distinct cells and never stand on blocks, and the grid was freshly built,
        // so each AddGoal lands on a cell with neither a goal nor a block.
        goals = new Goal[numberOfPawns];
        int goalIndex = 0;
        foreach(Pawn pawn in pawns)
        {
            Goal goal = new Goal();
            goal.color = pawn.color;
            pawn.cell.AddGoal(goal);
            goals[goalIndex++] = goal;
        }

        // Pawns go back to the first snapshot; the second SaveInitialState then records those
        // positions together with the new goals.
        LoadInitialPawnStates();
        SaveInitialState();

        if(IsSolved())
        {
            return false;
        }

        for(int i = 0; i < pawns.Length; i++)
        {
            if(pawnMoved[i] == false)
                return false;
        }

        return true;
    }

    /// <summary>
    /// An empty goals array counts as solved.
    /// </summary>
    public bool IsSolved()
    {
        foreach(Goal g in goals)
        {
            if(g.IsSolved() == false)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Compares each cell's pawn with its snapshot by colour only, so swapping two pawns of the
    /// same colour still counts as the initial state.
    /// </summary>
    public bool InInitialState()
    {
        for(int i=0;i<height;i++)
        {
            for(int j=0;j<width;j++)
            {
                if(cells[j,i].PawnInInitialState() == false)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Random.Range(0, 4) gives 0 to 3, which maps to Left, Right, Up or Down, never Start.
    /// </summary>
    public Movement RandomMovement()
    {
        int index = UnityEngine.Random.Range(0, 4);
        return (Movement)index;
    }

    /// <summary>
    /// Picks one of eight scan orders (rows or columns, each in either direction) and puts pawns
    /// into the first free cells it meets, packing them against one edge and corner. Option 0, for
    /// example, fills row y = 0 from x = 0 rightward, then row 1. Colours are then given
    /// round-robin: 5 pawns with 3 colours get 0, 1, 2, 0, 1.
    /// </summary>
    public void GeneratePawnsAtInitialPosition()
    {
        pawns = new Pawn[numberOfPawns];
        pawnsCreated = 0;

        int option = UnityEngine.Random.Range(0, 8);

        switch(option)
        {
            case 0:
                for(int y = 0; y < height; y++)
                {
                    for(int x = 0; x < width; x++)
                    {
                        // Occupied or blocked cells are skipped. The count check runs only after a
                        // pawn is created, and the outer check ends the scan.
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 1:
                for(int y = height - 1; y >= 0; y--)
                {
                    for(int x = 0; x < width; x++)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 2:
                for(int y = 0; y < height; y++)
                {
                    for(int x = width - 1; x >= 0; x--)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 3:
                for(int y = height - 1; y >= 0; y--)
                {
                    for(int x = width - 1; x >= 0; x--)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 4:
                for(int x = width - 1; x >= 0; x--)
                {
                    for(int y = height - 1; y >= 0; y--)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 5:
                for(int x = width - 1; x >= 0; x--)
                {
                    for(int y = 0; y < height; y++)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 6:
                for(int x = 0; x < width; x++)
                {
                    for(int y = height - 1; y >= 0; y--)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
            case 7:
                for(int x = 0; x < width; x++)
                {
                    for(int y = 0; y < height; y++)
                    {
                        if(CreatePawn(x, y) == null) continue;
                        if(pawnsCreated == numberOfPawns) break;
                    }
                    if(pawnsCreated == numberOfPawns) break;
                }
                break;
        }
        // The logged option number tells which scan order ran out of free cells.
        if(pawnsCreated != numberOfPawns)
            Debug.LogError("Couldn't create all pawns " + option);

        int color = 0;
        foreach(Pawn p in pawns)
        {
            p.color = color++;
            if(color >= numberOfColors)
                color = 0;
        }
    }

    /// <summary>
    /// Returns null without placing anything when the cell holds a pawn or a block. Otherwise it
    /// appends to pawns at pawnsCreated, so the caller must have sized pawns and reset the counter.
    /// </summary>
    private Pawn CreatePawn(int x, int y)
    {
        if(cells[x, y].CanAddPawn() == false)
            return null;
        Pawn pawn = new Pawn();
        cells[x, y].AddPawn(pawn);
        pawns[pawnsCreated] = pawn;
        pawnsCreated++;
        return pawn;
    }

    /// <summary>
    /// Writes the layout LoadHT reads: the counts, plus ht["cells"] as a list of rows by y, each
    /// row a list of per-cell item lists from Cell.ToArrayList.
    /// </summary>
    public Hashtable ToHashtable()
    {
        Hashtable ht = new Hashtable();

        ht.Add("width", width);
        ht.Add("height", height);
        ht.Add("numberOfPawns", numberOfPawns);
        ht.Add("numberOfColors", numberOfColors);
        ht.Add("numberOfBlocks", numberOfBlocks);

        ArrayList cellsAL = new ArrayList();
        for(int y = 0; y < height; y++)
        {
            ArrayList cellsY = new ArrayList();
            for(int x = 0; x < width; x++)
            {
                cellsY.Add(cells[x, y].ToArrayList());
            }
            cellsAL.Add(cellsY);
        }
        ht.Add("cells", cellsAL);

        return ht;
    }


    /// <summary>
    /// Lists pawns as colour-x-y joined by commas, scanning columns by x and then cells by y. A
    /// colour-2 pawn at (3, 1) and a colour-0 pawn at (4, 0) give "2-3-1,0-4-0", the format
    /// LoadPawnSignature reads back.
    /// </summary>
    public string ToPawnsSignature()
    {
        string pawnsSignature = string.Empty;
        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                Pawn pawn = cells[x, y].GetPawn();
                if(pawn == null) continue;
                if(pawnsSignature != string.Empty)
                    pawnsSignature += ",";
                pawnsSignature += pawn.color + "-" + x + "-" + y;
            }
        }
        return pawnsSignature;
    }

    /// <summary>
    /// Uses the same format and scan order as ToPawnsSignature, but for goals.
    /// </summary>
    public string ToGoalsSignature()
    {
        string goalsSignature = string.Empty;
        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                Goal goal = cells[x, y].GetGoal();
                if(goal == null) continue;
                if(goalsSignature != string.Empty)
                    goalsSignature += ",";
                goalsSignature += goal.color + "-" + x + "-" + y;
            }
        }
        return goalsSignature;
    }

    /// <summary>
    /// Takes every pawn off its cell, then creates new pawn objects from the signature through
    /// CreatePawn; the saved initial state is left unchanged.
    /// </summary>
    public void LoadPawnSignature(string signature)
    {
        foreach(Pawn pawn in pawns)
            pawn.cell.RemoveItem(pawn);
        pawns = new Pawn[numberOfPawns];

        string[] pawnsItems = signature.Split(',');
        pawnsCreated = 0;
        foreach(string item in pawnsItems)
        {
            // The fields are colour, x and y, in the order ToPawnsSignature writes them.
            string[] data = item.Split('-');
            Pawn pawn = CreatePawn(int.Parse(data[1]), int.Parse(data[2]));
            pawn.color = int.Parse(data[0]);
        }
    }

    /// <summary>
    /// Moves every pawn at most one cell in the given direction when the target cell has no pawn
    /// and no block; goals do not stop pawns. Each scan starts at the leading edge, so a pawn can
    /// follow a neighbour that has just moved out. With pawns at x = 1 and 2 and x = 0 free, Left
    /// moves them to 0 and 1, while a scan from the other side would leave the second one stuck.
    /// Returns whether any pawn moved.
    /// </summary>
    public bool Move(Movement movement)
    {
        bool hasMoved = false;
        switch(movement)
        {
            case Movement.Left:
                for(int y = 0; y < height; y++)
                {
                    // x starts at 1 because column 0 has no cell to its left.
                    for(int x = 1; x < width; x++)
                    {
                        Pawn pawn = cells[x, y].GetPawn();
                        if(pawn == null) continue;
                        if(cells[x - 1, y].CanAddPawn())
                        {
                            cells[x, y].RemoveItem(pawn);
                            cells[x - 1, y].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            case Movement.Right:
                for(int y = 0; y < height; y++)
                {
                    // Right scans from width-2 downward, the mirror of Left; Up and Down do the
                    // same along y, with Up pointing toward y = 0.
                    for(int x = width - 2; x >= 0; x--)
                    {
                        Pawn pawn = cells[x, y].GetPawn();
                        if(pawn == null) continue;
                        if(cells[x + 1, y].CanAddPawn())
                        {
                            cells[x, y].RemoveItem(pawn);
                            cells[x + 1, y].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            case Movement.Up:
                for(int x = 0; x < width; x++)
                {
                    for(int y = 1; y < height; y++)
                    {
                        Pawn pawn = cells[x, y].GetPawn();
                        if(pawn == null) continue;
                        if(cells[x, y - 1].CanAddPawn())
                        {
                            cells[x, y].RemoveItem(pawn);
                            cells[x, y - 1].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            case Movement.Down:
                for(int x = 0; x < width; x++)
                {
                    for(int y = height - 2; y >= 0; y--)
                    {
                        Pawn pawn = cells[x, y].GetPawn();
                        if(pawn == null) continue;
                        if(cells[x, y + 1].CanAddPawn())
                        {
                            cells[x, y].RemoveItem(pawn);
                            cells[x, y + 1].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
        }

        if(debug)
            Debug.Log("HasMoved " + hasMoved);

        // Counted even when nothing moved or when movement is Start.
        moveId++;
        lastMove = movement;	
        return hasMoved;
    }

    /// <summary>
    /// Compares pawn counts, colour counts and each cell's pawn colour. board.cells is indexed with
    /// this board's width and height, so both boards need the same size.
    /// </summary>
    public bool EqualPawns(Board board)
    {
        if(numberOfPawns != board.numberOfPawns || numberOfColors != board.numberOfColors)
            return false;

        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                if(cells[x, y].EqualPawns(board.cells[x, y]) == false)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Snapshots each cell's current item list; the Item objects are shared, not copied.
    /// </summary>
    public void SaveInitialState()
    {
        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                cells[x, y].SaveInitialItems();
            }
        }
    }

    /// <summary>
    /// Restores only pawns and leaves goals and blocks as they are. The result does not depend on
    /// cell order, because RemoveItem clears a pawn's cell only while it still points at the cell
    /// being processed, so a pawn already placed elsewhere keeps its new cell.
    /// </summary>
    public void LoadInitialPawnStates()
    {
        for(int x = 0; x < width; x++)
        {
            for(int y = 0; y < height; y++)
            {
                cells[x, y].LoadInitialPawnState();
            }
        }
    }

    public void Restart()
    {
        LoadInitialPawnStates();
    }

    /// <summary>
    /// Builds one text line per row, top row y = 0 first, with cells separated by "|": X for a
    /// block, V for a pawn on a goal, G for an empty goal, P for a pawn and _ for an empty cell. A
    /// row with a block, an empty cell and a pawn reads "X|_|P".
    /// </summary>
    public override string ToString()
    {
        string debugString = string.Empty;
        for(int y = 0; y < height; y++)
        {
            string data = string.Empty;
            for(int x = 0; x < width; x++)
            {
                if(data != string.Empty)
                    data += "|";
                if(cells[x, y].IsBlocked())
                    data += "X";
                else if(cells[x, y].GetGoal() != null)
                {
                    if(cells[x, y].GetPawn() != null)
                        data += "V";
                    else
                        data += "G";
                }
                else if(cells[x, y].GetPawn() != null)
                    data += "P";
                else
                    data += "_";
            }
            debugString = debugString + data + "\n";
        }
        return debugString;
    }

    /// <summary>
    /// Builds a key for the whole layout row by row. A block writes X, an empty cell writes _, and
    /// any other cell writes (goal colour + 1) * 10 plus (pawn colour + 1), followed by a comma. A
    /// colour-0 goal under a colour-2 pawn gives 10 + 3 = 13, written "13,"; a lone colour-1 pawn
    /// gives "2,".
    /// </summary>
    public string HashKey()
    {
        string key = string.Empty;
        for(int y = 0; y < height; y++)
        {
            for(int x = 0; x < width; x++)
            {
                if(cells[x, y].IsBlocked())
                {
                    key += "X";
                }
                else
                {
                    Goal goal = cells[x, y].GetGoal();
                    Pawn pawn = cells[x, y].GetPawn();
                    if(goal == null && pawn == null)
                    {
                        key += "_";
                    }
                    else
                    {
                        int val = 0;
                        if(goal != null)
                            val += (goal.color + 1) * 10;
                        if(pawn != null)
                            val += (pawn.color + 1);

                        key += val + ",";
                    }
                }
            }
        }
        return key;
    }

    /// <summary>
    /// The neighbour lookups return null at the grid edge; up points toward y = 0, the same
    /// direction Move.Up shifts pawns.
    /// </summary>
    public Cell GetNeighbourUp(Cell cell)
    {
        if(cell.y == 0)
            return null;
        return cells[cell.x, cell.y - 1];
    }
    public Cell GetNeighbourDown(Cell cell)
    {
        if(cell.y == height - 1)
            return null;
        return cells[cell.x, cell.y + 1];
    }
    public Cell GetNeighbourLeft(Cell cell)
    {
        if(cell.x == 0)
            return null;
        return cells[cell.x - 1, cell.y];
    }
    public Cell GetNeighbourRight(Cell cell)
    {
        if(cell.x == width - 1)
            return null;
        return cells[cell.x + 1, cell.y];
    }
}

/// <summary>
/// A Cell is one grid square holding a list of items. Built by the first constructor, items stays
/// null until something is added, while the Hashtable constructor always makes a list.
/// </summary>
public class Cell
{
    public Board board;
    public List<Item> items;
    /// <summary>
    /// Snapshot of items made by SaveInitialItems; it holds the same Item objects, not copies.
    /// </summary>
    List<Item> initialItems;

    public int x, y;

    bool debug = false;

    public Cell(Board board, int x, int y)
    {
        this.board = board;
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Builds each item from its Hashtable through ItemFactory and links it back to this cell.
    /// </summary>
    public Cell(Board board, int x, int y, ArrayList itemsAL)
    {
        this.board = board;
        this.x = x;
        this.y = y;

        items = new List<Item>();

        ItemFactory itemFactory = new ItemFactory();

        foreach(Hashtable ht in itemsAL)
        {
            Item item = itemFactory.CreateItem(ht);
            item.cell = this;
            items.Add(item);
        }
    }

    /// <summary>
    /// Refuses a cell that already holds a pawn, block or goal, so a block never shares a cell.
    /// </summary>
    public bool AddBlock(Block block)
    {
        if(GetPawn() != null)
            return false;
        if(IsBlocked())
            return false;
        if(GetGoal() != null)
            return false;
        if(items == null)
            items = new List<Item>();
        items.Add(block);
        block.cell = this;
        return true;
    }

    /// <summary>
    /// A goal does not stop a pawn; only another pawn or a block does.
    /// </summary>
    public bool CanAddPawn()
    {
        if(GetPawn() != null)
            return false;
        if(IsBlocked())
            return false;
        return true;
    }

    public bool AddPawn(Pawn pawn)
    {
        if(CanAddPawn() == false)
            return false;

        if(debug)
            Debug.Log("Adding Pawn " + x + "," + y);

        if(items == null)
            items = new List<Item>();
        items.Add(pawn);
        pawn.cell = this;
        return true;
    }

    /// <summary>
    /// An existing goal stops the add; a block only triggers the logged error, and the goal is
    /// still added.
    /// </summary>
    public void AddGoal(Goal goal)
    {
        if(IsBlocked())
            Debug.LogError("Cant Add Goal over Block");
        if(GetGoal() != null)
        {
            Debug.LogError("Cant Add Goal over Goal");
            return;
        }
        if(items == null)
            items = new List<Item>();
        items.Add(goal);
        goal.cell = this;
    }

    /// <summary>
    /// Returns the first pawn in items, or null; GetGoal does the same for goals.
    /// </summary>
    public Pawn GetPawn()
    {
        if(items == null)
            return null;
        foreach(Item i in items)
        {
            if(i.itemType == Item.ItemType.Pawn)
                return i as Pawn;
        }
        return null;
    }

    public Goal GetGoal()
    {
        if(items == null)
            return null;
        foreach(Item i in items)
        {
            if(i.itemType == Item.ItemType.Goal)
                return i as Goal;
        }
        return null;
    }

    public bool IsBlocked()
    {
        if(items == null)
            return false;
        foreach(Item i in items)
        {
            if(i.itemType == Item.ItemType.Block)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Clears item.cell only when it still points here, so removing a pawn that was already placed
    /// in another cell does not detach it from there. Returns false when the list is null or lacks
    /// the item.
    /// </summary>
    public bool RemoveItem(Item item)
    {
        if(items == null)
            return false;
        if(item.cell == this)
            item.cell = null;
        return items.Remove(item);
    }

    public ArrayList ToArrayList()
    {
        ArrayList itemsAL = new ArrayList();
        if(items != null)
        {
            foreach(Item item in items)
            {
                itemsAL.Add(item.ToHashtable());
            }
        }
        return itemsAL;
    }

    /// <summary>
    /// a == b covers both cells being empty and both holding the same pawn; otherwise the pawns
    /// compare by colour through Pawn.Equals.
    /// </summary>
    public bool EqualPawns(Cell cell)
    {
        Pawn a = GetPawn();
        Pawn b = cell.GetPawn();
        if(a == b) return true;
        if(a == null && b != null) return false;
        if(a != null && b == null) return false;
        return a.Equals(b);
    }

    /// <summary>
    /// Shallow copy: later moves change items without touching initialItems.
    /// </summary>
    public void SaveInitialItems()
    {
        if(items == null)
        {
            initialItems = null;
        }
        else
        {
            initialItems = new List<Item>();
            foreach(Item i in items)
            {
                initialItems.Add(i);
            }
        }
    }

    /// <summary>
    /// Restores every saved item, not only pawns, and points each one back at this cell.
    /// </summary>
    public void LoadInitialState()
    {
        if(initialItems == null)
        {
            if(debug)
                Debug.Log("Loading nothing");
            items = null;
        }
        else
        {
            items = new List<Item>();
            foreach(Item item in initialItems)
            {
                if(debug)
                    Debug.Log("Adding item " + item.itemType);
                items.Add(item);
                item.cell = this;
            }
        }
    }

    /// <summary>
    /// Removes the pawn that is here now before adding the saved one, since AddPawn refuses a cell
    /// that already has a pawn.
    /// </summary>
    public void LoadInitialPawnState()
    {
        Pawn pawn = GetPawn();
        if(pawn != null)
        {
            RemoveItem(pawn);
            if(debug)
                Debug.Log("Removing  pawn ");
        }
        if(initialItems == null)
            return;
        foreach(Item item in initialItems)
        {
            if(item.itemType == Item.ItemType.Pawn)
            {
                AddPawn(item as Pawn);
            }
        }
    }

    /// <summary>
    /// Compares by colour: returns true when both the snapshot and the cell have no pawn, or when
    /// the first saved pawn equals the current one.
    /// </summary>
    public bool PawnInInitialState()
    {
        Pawn cellPawn = GetPawn();
        if(initialItems == null && cellPawn == null)
            return true;
        if(initialItems == null && cellPawn != null)
            return false;
        foreach(Item i in initialItems)
        {
            if(i.itemType == Item.ItemType.Pawn)
            {
                if(cellPawn == null)
                    return false;
                return (i as Pawn).Equals(cellPawn);
            }
        }
        return cellPawn == null;
    }

    /// <summary>
    /// Squared Euclidean distance in cells: (0,0) to (3,4) gives 9 + 16 = 25.
    /// </summary>
    public int GetSqrDistance(Cell cell)
    {
        if(cell == this)
            return 0;
        int x = this.x - cell.x;
        int y = this.y - cell.y;
        return x * x + y * y;
    }

    /// <summary>
    /// Takes the square root and rounds it to the nearest int: 25 gives 5, while (0,0) to (1,1)
    /// gives sqrt(2) ≈ 1.41, which rounds to 1.
    /// </summary>
    public int GetDistance(Cell cell)
    {
        return (int)Mathf.Round(Mathf.Sqrt(GetSqrDistance(cell)));
    }

    /// <summary>
    /// Cells are equal when their coordinates match, even if they belong to different boards.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj.GetType() != GetType())
            return false;
        if((obj as Cell).x != x)
            return false;
        if((obj as Cell).y != y)
            return false;
        return true;
    }

    /// <summary>
    /// Built from x and y using the owning board's width.
    /// </summary>
    public override int GetHashCode()
    {
        return x * board.width + y;
    }
}

/// <summary>
/// A Goal records the pawn colour that solves it.
/// </summary>
public class Goal:Item
{
    public int color;

    public Goal()
    {
        itemType = ItemType.Goal;
    }

    public Goal(Hashtable ht)
    {
        itemType = ItemType.Goal;
        color = (int)UVUtil.ToLong(ht["color"]);
    }

    public override Hashtable ToHashtable()
    {
        Hashtable ht = base.ToHashtable();
        ht.Add("color", color);
        return ht;
    }

    /// <summary>
    /// Solved only while the goal sits in a cell that holds a pawn of the same colour.
    /// </summary>
    public bool IsSolved()
    {
        if(cell == null)
            return false;
        Pawn pawn = cell.GetPawn();
        if(pawn == null)
            return false;
        return pawn.color == color;
    }
}

/// <summary>
/// Base type for everything a cell holds; cell is the back-reference that the Cell add and remove
/// methods keep up to date.
/// </summary>
public class Item
{
    public enum ItemType
    {
        Pawn,
        Block,
        Goal,
    }

    public Cell cell;

    public ItemType itemType;

    public Item()
    {
    }

    /// <summary>
    /// Stores the type as its enum name, such as "Pawn", which ItemFactory parses back; subclasses
    /// add their own fields.
    /// </summary>
    public virtual Hashtable ToHashtable()
    {
        Hashtable ht = new Hashtable();
        ht.Add("itemType", itemType.ToString());
        return ht;
    }
}

public class ItemFactory
{
    public ItemFactory()
    {

    }

    /// <summary>
    /// Parses the stored type name with Enum.Parse, which throws on a name that is not an ItemType
    /// member, then calls the matching Hashtable constructor.
    /// </summary>
    public Item CreateItem(Hashtable ht)
    {
        Item.ItemType type = (Item.ItemType)Enum.Parse(typeof(Item.ItemType), ht["itemType"].ToString());
        Item item = null;
        switch(type)
        {
            case Item.ItemType.Block:
                item = new Block(ht);
                break;
            case Item.ItemType.Pawn:
                item = new Pawn(ht);
                break;
            case Item.ItemType.Goal:
                item = new Goal(ht);
                break;
        }
        return item;
    }
}

public class Pawn:Item
{
    public int color;

    public Pawn()
    {
        itemType = ItemType.Pawn;
    }

    public Pawn(Hashtable ht)
    {
        itemType = ItemType.Pawn;
        color = (int)UVUtil.ToLong(ht["color"]);
    }

    public override Hashtable ToHashtable()
    {
        Hashtable ht = base.ToHashtable();
        ht.Add("color", color);
        return ht;
    }

    /// <summary>
    /// Pawns compare by colour alone, so two distinct pawns of one colour are equal, and
    /// GetHashCode returns the colour to match.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj.GetType() != GetType())
            return false;
        if((obj as Pawn).color != color)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return color;
    }
}
