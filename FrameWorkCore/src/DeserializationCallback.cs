/// <summary>
/// Delegate mapping a type name and an id to an IReflection instance.
/// </summary>
delegate IReflection DeserializationCallback(string type, string id);
