/// <summary>
/// Four gradient directions, numbered from 0 in declaration order.
/// </summary>
public enum GradientMode
{
    HORIZONTAL = 0,
    VERTICAL,
    DIAGONAL_1,
    DIAGONAL_2,
}
