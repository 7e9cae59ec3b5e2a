/*
 * A knight jumps to the eight squares two along one axis and one along the other.
 */
using System.Collections.Generic;

public class Knight : Chessman {

    public override List<TileControl> PossibleMove() {
        return Reach(false, 1, 2, 2, 1, 2, -1, 1, -2, -1, -2, -2, -1, -2, 1, -1, 2);
    }
}
