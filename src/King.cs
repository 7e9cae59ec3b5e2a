/*
 * A king steps once in any of the eight directions.
 */
using System.Collections.Generic;

public class King : Chessman {

    public override List<TileControl> PossibleMove() {
        return Reach(false, 1, 1, 1, 0, 1, -1, 0, 1, 0, -1, -1, 1, -1, 0, -1, -1);
    }
}
