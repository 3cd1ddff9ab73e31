/// <summary>
/// Nine anchor points of a rectangle, from UP_LEFT=0 to DOWN_RIGHT.
/// </summary>
public enum Pivot
{
    UP_LEFT = 0,
    UP_CENTER,
    UP_RIGHT,
    CENTER_LEFT,
    CENTER,
    CENTER_RIGHT,
    DOWN_LEFT,
    DOWN_CENTER,
    DOWN_RIGHT
}
