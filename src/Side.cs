/// <summary>
/// The two sides; White is the default value and moves first.
/// </summary>
public enum Side {
    White,
    Black
}
