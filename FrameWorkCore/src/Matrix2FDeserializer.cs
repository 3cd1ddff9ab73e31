using System.Windows.Forms.Design;
using Newtonsoft.Json;

/// <summary>
/// Receives a type name and an id, and returns the matching object.
/// </summary>
delegate IReflection DeserializationCallback(string type, string id);
