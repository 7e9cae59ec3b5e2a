/// <summary>
/// The first byte of each real-time message: 0 is a move, 1 a turn switch.
/// </summary>
public enum NetworkingCode {
    playerMakesMove,
    switchTurn
}
