/*
 * Turns mouse clicks into chess moves for a game played on one device. A press records the tile or
 * chessman under the cursor, and a release acts only if the ray hits that same object again. A
 * piece click goes to SelectChessman and a tile click goes to DecideMove. Selecting a piece swaps
 * its materials and shows its allowed tiles. MovePiece restores the materials, applies the move
 * through RpcMovePiece and clears the highlights. selectedChessman, previousMat and allowedMoves
 * carry the selection between clicks.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSingle : MonoBehaviour {
    public Side Side { get; set; }
    [SerializeField] private Material selectedMat;
    /// <summary>
    /// Holds the material of the last renderer visited during selection, and that one material is
    /// written back to every renderer on deselect.
    /// </summary>
    private Material previousMat;
    private List<TileControl> allowedMoves;
    /// <summary>
    /// Set on mouse press and reset to null on release, so a click counts only when press and
    /// release land on the same object.
    /// </summary>
    private TileControl tmpTile { get; set; }
    private Chessman tmpChessman { get; set; }
    private Chessman selectedChessman { get; set; }

    private void Awake() {
        allowedMoves = new List<TileControl>();
    }

    private void Update() {
        Side = BoardControl.Instance.SideTurn; // one device plays both sides
        GetPlayerClick();
    }

    private void GetPlayerClick() {
        // Update copies SideTurn into Side just before this call, so calls from Update always get
        // past this check.
        if (Side != BoardControl.Instance.SideTurn)
            return;

        if (Input.GetMouseButtonDown(0)) {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
                var tile = hit.collider.GetComponent<TileControl>();
                if (tile) {
                    tmpTile = tile;
                } else {
                    var man = hit.collider.GetComponent<Chessman>();
                    if (man) {
                        tmpChessman = man;
                    }
                }
            }
        } else if (Input.GetMouseButtonUp(0)) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A pending tile press is handled before a pending chessman press.
            if (tmpTile != null) {
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
                    var tile = hit.collider.GetComponent<TileControl>();
                    if (tile) {
                        if (tile == tmpTile) {
                            DecideMove(null, tile);
                        }
                    }
                }

                tmpTile = null;
            } else if (tmpChessman != null) {
                RaycastHit hit;
                // Chessman release rays reach only 100 units, while the tile rays are unlimited.
                if (Physics.Raycast(ray, out hit, 100)) {
                    var man = hit.collider.GetComponent<Chessman>();
                    if (man) {
                        if (man == tmpChessman) {
                            SelectChessman(man);
                        }
                    }
                }

                tmpChessman = null;
            }
        }
    }

    private void MovePiece(TileControl tile) {
        foreach (var smr in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>()) {
            smr.material = previousMat;
        }
        // The destination coordinates come first and the source second, matching RpcMovePiece's
        // parameters.
        RpcMovePiece(tile.X, tile.Z, selectedChessman.tile.X, selectedChessman.tile.Z);
        ClearAllowedMoves();
        selectedChessman = null;
    }

    public void RpcMovePiece(int tileX, int tileZ, int cmX, int cmZ) {
        TileControl tileDestination = BoardControl.Instance.tileGrid[tileX, tileZ];
        // The moving piece is read from the source tile's occupant, not from selectedChessman.
        Chessman man = BoardControl.Instance.tileGrid[cmX, cmZ].Occupant;

        if (tileDestination.Occupant != null) {
            // Any occupant of the destination takes the attack before the occupancy is overwritten
            // below, even when the source tile turns out empty.
            tileDestination.Occupant.TakeAttack(man);
        }

        if (man == null) {
            return;
        }

        if (man.GetType() == typeof(Pawn)) {
            // Either back rank counts, whatever the team. For example, a pawn reaching Z 7 is
            // replaced by the team's Queen prefab, which inherits the pawn's tile, side, team and
            // transform.
            if (tileDestination.Z == 7 || tileDestination.Z == 0) {
                var promoted = Instantiate(Resources.Load("Prefabs/" + man.team + "/Queen", typeof(GameObject))) as GameObject;
                promoted.transform.position = man.transform.position;
                promoted.transform.rotation = man.transform.rotation;
                promoted.GetComponent<Chessman>().tile = man.tile;
                promoted.GetComponent<Chessman>().side = man.side;
                promoted.GetComponent<Chessman>().team = man.team;
                Destroy(man.gameObject);
                man = promoted.GetComponent<Chessman>();
            }
        }

        man.Destination = tileDestination;
        // Must run before man.tile is reassigned, since man.tile still points at the source tile
        // here.
        man.tile.Occupant = null;
        tileDestination.Occupant = man;
        man.tile = tileDestination;

        BoardControl.Instance.SwitchSide();
    }

    private void SelectChessman(Chessman man) {
        if (selectedChessman != null) {
            foreach (var smr in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                smr.material = previousMat;
            }
        }
        // Clicking a piece of the side not on turn is treated as a capture attempt.
        if (man.side != BoardControl.Instance.SideTurn) {
            DecideMove(man);
            return;
        }
        ClearAllowedMoves();
        allowedMoves = man.PossibleMove();
        // A piece with no moves is not selected, though the earlier highlights are already gone.
        if (allowedMoves.Count == 0) {
            return;
        }
        selectedChessman = man;
        foreach (var smr in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>()) {
            previousMat = smr.material;
            // The shared selection material takes the piece's texture, so the highlight keeps the
            // piece's look.
            selectedMat.mainTexture = previousMat.mainTexture;
            smr.material = selectedMat;
        }
        foreach (var tile in allowedMoves) {
            tile.GetComponent<MeshRenderer>().enabled = true;
        }
    }

    private void DecideMove(Chessman man = null, TileControl tile = null) {
        // A capture needs an active selection, an opposing piece, and that piece's tile among the
        // allowed moves.
        if (man != null && selectedChessman != null && man.side != selectedChessman.side && allowedMoves.Contains(man.tile)) {
            MovePiece(man.tile);
        }
        if (tile != null) {
            if (selectedChessman != null) {
                if (allowedMoves.Contains(tile)) {
                    MovePiece(tile);
                } else if (tile.Occupant != null && tile.Occupant.side == BoardControl.Instance.SideTurn) {
                    SelectChessman(tile.Occupant);
                } else if (tile.Occupant == null) {
                    foreach (var smr in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                        smr.material = previousMat;
                    }
                    selectedChessman = null;
                    ClearAllowedMoves();
                }
            } else {
                if (tile.Occupant != null && tile.Occupant.side == BoardControl.Instance.SideTurn) {
                    SelectChessman(tile.Occupant);
                }
            }
        }
    }

    /// <summary>
    /// Hides the tile highlights before forgetting the tiles, since they can't be found again after
    /// Clear.
    /// </summary>
    private void ClearAllowedMoves() {
        foreach (var tile in allowedMoves) {
            tile.GetComponent<MeshRenderer>().enabled = false;
        }
        allowedMoves.Clear();
    }
}
