/// <summary>
/// Five property filter levels, numbered from NoFilter=0 upward.
/// </summary>
public enum PropertyFilter
{
    NoFilter = 0,
    ReadOnlyFilter,
    SerializeFilter,
    EditorFilter,
    FullFilter
}
