/*
 * One board square, holding its grid coordinates and the piece on it, if any.
 */
using UnityEngine;

public class TileControl : MonoBehaviour {
    public int X { get; set; }
    public int Z { get; set; }
    public Chessman Occupant { get; set; }
}
