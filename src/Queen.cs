/*
 * A queen slides along all eight lines, the rook's and the bishop's together.
 */
using System.Collections.Generic;

public class Queen : Chessman {

    public override List<TileControl> PossibleMove() {
        return Reach(true, 1, 1, 1, 0, 1, -1, 0, 1, 0, -1, -1, 1, -1, 0, -1, -1);
    }
}
