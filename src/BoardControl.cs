/*
 * Holds the board as an 8 by 8 grid of tiles indexed [x, z], one per square at world position (x,
 * 0, z), and tracks whose turn it is. BuildBoard makes the tiles, places White on z 0 and 1 and
 * Black on z 6 and 7, and gives the turn to White. ClearBoard destroys tiles and pieces and sets
 * the grid back to null, which the host's Screen reads as no board. Awake publishes the component
 * through the static Instance.
 */
using UnityEngine;

public class BoardControl : MonoBehaviour {

    public static BoardControl Instance;

    public TileControl[,] tileGrid;

    public Side SideTurn { get; private set; }

    private static readonly string[] backRank = { "Rook", "Knight", "Bishop", "Queen", "King", "Bishop", "Knight", "Rook" };

    void Awake() {
        Instance = this;
    }

    public void SwitchSide() {
        SideTurn = SideTurn == Side.White ? Side.Black : Side.White;
    }

    public void BuildBoard() {
        tileGrid = new TileControl[8, 8];

        for (int x = 0; x < 8; x++) {
            for (int z = 0; z < 8; z++) {
                GameObject tileObj = new GameObject("Tile");
                tileObj.transform.position = new Vector3(x, 0, z);
                tileObj.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
                tileObj.AddComponent<MeshRenderer>().enabled = false;
                tileGrid[x, z] = tileObj.AddComponent<TileControl>();
                tileGrid[x, z].X = x;
                tileGrid[x, z].Z = z;
            }

            AddPiece(backRank[x], Side.White, x, 0);
            AddPiece("Pawn", Side.White, x, 1);
            AddPiece("Pawn", Side.Black, x, 6);
            AddPiece(backRank[x], Side.Black, x, 7);
        }

        SideTurn = Side.White;
    }

    public void ClearBoard() {
        if (tileGrid == null) {
            return;
        }

        foreach (TileControl tile in tileGrid) {
            if (tile.Occupant != null) {
                Destroy(tile.Occupant.gameObject);
            }
            Destroy(tile.gameObject);
        }

        tileGrid = null;
    }

    void AddPiece(string piece, Side side, int x, int z) {
        // The prefab path is side then piece, as in Prefabs/White/Knight. The piece learns its
        // side and tile and the tile learns its occupant, so both links agree.
        GameObject pieceObj = Instantiate(Resources.Load("Prefabs/" + side + "/" + piece, typeof(GameObject)), new Vector3(x, 0, z), Quaternion.identity) as GameObject;
        Chessman man = pieceObj.GetComponent<Chessman>();
        man.side = side;
        man.team = side.ToString();
        man.tile = tileGrid[x, z];
        tileGrid[x, z].Occupant = man;
    }
}
