/*
 * A rook slides along the four straight lines until the edge or a piece.
 */
using System.Collections.Generic;

public class Rook : Chessman {

    public override List<TileControl> PossibleMove() {
        return Reach(true, 1, 0, -1, 0, 0, 1, 0, -1);
    }
}
