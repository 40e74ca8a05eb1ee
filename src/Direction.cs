/// <summary>
/// A side choice of left or right, with NONE when neither side applies.
/// </summary>
public enum Direction {
    NONE,
    LEFT,
    RIGHT
}
