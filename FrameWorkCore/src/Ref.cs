/// <summary>
/// Holds an object id; a null object gives -1.
/// </summary>
public struct Ref
{
    public Ref(BaseObject _obj) { id = _obj == null ? -1 : _obj.Id; }
    public Ref(int _id) { id = _id; }

    public int id;
}
