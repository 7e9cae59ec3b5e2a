/*
 * Base of the piece classes: each keeps its side and its tile, and is moved onto its Destination
 * tile every frame. Subclasses list their moves through PossibleMove, and the ones shown do it by
 * passing step pairs to Reach. TakeAttack plays the attacker's sound and destroys this piece.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Chessman : MonoBehaviour {
    public Side side;
    public string team;
    public TileControl tile;

    public TileControl Destination { get; set; }

    void Awake() {
        // PlayerPrefs.GetFloat gives 0 for a key never saved, so pieces are silent until an FX
        // volume is stored.
        GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("FXVolume");
    }

    void Update() {
        if (Destination != null) {
            transform.position = Destination.transform.position;
        }
    }

    public abstract List<TileControl> PossibleMove();

    public void TakeAttack(Chessman attacker) {
        // The sound comes from the attacker, since this piece's object is destroyed right after.
        attacker.GetComponent<AudioSource>().Play();
        Destroy(gameObject);
    }

    // Each (x, z) pair is a step; a sliding piece repeats it until the edge or a piece stops it.
    protected List<TileControl> Reach(bool slide, params int[] steps) {
        List<TileControl> moves = new List<TileControl>();
        for (int i = 0; i < steps.Length; i += 2) {
            // Needs tile set and the grid built. For example, a bishop on c1 (2, 0) with step (1,
            // 1), d2 empty and an enemy on e3, adds d2 and e3 and stops; an own piece on e3 would
            // stop it after d2 alone.
            int x = tile.X + steps[i], z = tile.Z + steps[i + 1];
            while (x >= 0 && x < 8 && z >= 0 && z < 8) {
                TileControl target = BoardControl.Instance.tileGrid[x, z];
                if (target.Occupant == null || target.Occupant.side != side) {
                    moves.Add(target);
                }
                if (!slide || target.Occupant != null) {
                    break;
                }
                x += steps[i];
                z += steps[i + 1];
            }
        }
        return moves;
    }
}
