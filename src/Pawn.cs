/*
 * Computes a pawn's legal target tiles on the 8x8 tileGrid, which is indexed [X, Z] from 0 to 7.
 * White advances toward higher Z and Black toward lower Z. Each side can capture diagonally only
 * onto a tile held by the enemy, step one tile forward onto an empty tile, and step two tiles from
 * its starting row when both tiles ahead are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pawn : Chessman {

    public override List<TileControl> PossibleMove() {

        List<TileControl> moves = new List<TileControl>();

        if (side == Side.White) {
            

            // The X and Z checks keep the diagonal indexes inside 0..7, so a white pawn on X 0 has
            // no left capture and a pawn on Z 7 has no capture at all.
            if (tile.X != 0 && tile.Z != 7) {
                TileControl attackTile = BoardControl.Instance.tileGrid[tile.X - 1, tile.Z + 1];
                if (attackTile.Occupant != null && attackTile.Occupant.side != side) {
                    moves.Add(attackTile);
                }
            }

            if (tile.X != 7 && tile.Z != 7) {
                TileControl attackTile = BoardControl.Instance.tileGrid[tile.X + 1, tile.Z + 1];

                if (attackTile.Occupant != null && attackTile.Occupant.side != side) {
                    moves.Add(attackTile);
                }
            }

            if (tile.Z != 7) {

                TileControl tempTile = BoardControl.Instance.tileGrid[tile.X, tile.Z + 1];

                if (tempTile.Occupant == null) {
                    moves.Add(tempTile);
                }

                
            }

            // Example: a white pawn on (3,1) may reach (3,3) only if (3,2) and (3,3) are both
            // empty. Z 1 is the white start row, so Z + 2 stays in range.
            if (tile.Z == 1) {

                TileControl obstacleTile = BoardControl.Instance.tileGrid[tile.X, tile.Z + 1];

                if (obstacleTile.Occupant == null) {

                    TileControl tempTile = BoardControl.Instance.tileGrid[tile.X, tile.Z + 2];

                    if (tempTile.Occupant == null) {
                        moves.Add(tempTile);
                    }

                }
            }
        } else {

            if (tile.X != 0 && tile.Z != 0) {
                TileControl attackTile = BoardControl.Instance.tileGrid[tile.X - 1, tile.Z - 1];
                if (attackTile.Occupant != null && attackTile.Occupant.side != side) {
                    moves.Add(attackTile);
                }
            }

            if (tile.X != 7 && tile.Z != 0) {
                TileControl attackTile = BoardControl.Instance.tileGrid[tile.X + 1, tile.Z - 1];
                if (attackTile.Occupant != null && attackTile.Occupant.side != side) {
                    moves.Add(attackTile);
                }
            }

            if (tile.Z != 0) {

                TileControl tempTile = BoardControl.Instance.tileGrid[tile.X, tile.Z - 1];
                if (tempTile.Occupant == null) {
                    moves.Add(tempTile);
                }

                
            }

            // Black mirrors this from row 6, checking Z - 1 and then Z - 2.
            if (tile.Z == 6) {

                TileControl obstacleTile = BoardControl.Instance.tileGrid[tile.X, tile.Z - 1];

                if (obstacleTile.Occupant == null) {
                    TileControl tempTile = BoardControl.Instance.tileGrid[tile.X, tile.Z - 2];
                    if (tempTile.Occupant == null) {
                        moves.Add(tempTile);
                    }
                }

            }

            

        }

        // Promotion is not handled here, because Player.RpcMovePiece replaces a pawn that lands on
        // Z 0 or 7.
        return moves;
    }
}
