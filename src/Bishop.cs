/*
 * A bishop slides along the four diagonals until the edge or a piece.
 */
using System.Collections.Generic;

public class Bishop : Chessman {

    public override List<TileControl> PossibleMove() {
        return Reach(true, 1, 1, 1, -1, -1, 1, -1, -1);
    }
}
