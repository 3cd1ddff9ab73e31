/// <summary>
/// Exposes a PropertyFilter for a property given by name.
/// </summary>
public interface IReflection
{
    PropertyFilter GetPropertyFilter(string property);
}
