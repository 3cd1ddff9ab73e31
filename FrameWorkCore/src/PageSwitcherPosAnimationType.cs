/// <summary>
/// Four page slide directions, numbered from 0 in declaration order.
/// </summary>
public enum PageSwitcherPosAnimationType
{
    RIGHT_TO_LEFT = 0,
    LEFT_TO_RIGHT,
    DOWN_TO_UP,
    UP_TO_DOWN,
}
