/*
 * Snaps the given object by storing a pointer to it, until the snap is released (the object is then forgot).
 */

public class BoundSnapper
{
    // ----------------------------------------
    // Properties
    // ----------------------------------------
    public bool HasObject { get { return mSnappedObject != null; } }
    public ISnappable SnappedObject { get { return mSnappedObject; } }

    // ----------------------------------------
    // Interface
    // ----------------------------------------
    public virtual void Snap(ISnappable snapObject, Vector2F snapPos)
    {
        // Releasing through the virtual Release lets an override react to the object being dropped
        // before the new one is taken.
        if (mSnappedObject != null) Release();
        // The offset keeps the grab point fixed relative to the object. An object at (100,50)
        // grabbed at (110,60) gets offset (-10,-10), so a cursor at (200,200) puts it at
        // (190,190).
        mSnappedObject = snapObject; mOffset = mSnappedObject.Position - snapPos;
    }

    public virtual void UpdatePosition(Vector2F position)
    {
        if (mSnappedObject != null) mSnappedObject.Position = position + mOffset;
    }

    public virtual void Release()
    {
        mSnappedObject = null;
        mOffset = Vector2F.Zero;
    }

    public bool DefaultTrySnap(ISnappable objectToSnap, Vector2F cursorPos)
    {
        // The hit test uses the inclusive ContainsPoint, so a click on the border snaps the
        // object.
        if (objectToSnap.Bound.ContainsPoint(cursorPos))
        {
            this.Snap(objectToSnap, cursorPos);
            return true;
        }

        return false;
    }

    public bool DefaultTrySnap(ISnappable[] objectsToSnap, Vector2F cursorPos)
    {
        // The first hit in array order wins and later items are not tested. An empty array returns
        // false.
        foreach (ISnappable go in objectsToSnap)
            if (DefaultTrySnap(go, cursorPos)) return true;

        return false;
    }

    public void DefaultSnapLoop(Vector2F cursorPos, bool snapReleased)
    {
        if (HasObject)
        {
            // The position is updated before a release, so the object ends at the final cursor
            // position.
            UpdatePosition(cursorPos);
            if (snapReleased)
                Release();
        }
    }

    // ----------------------------------------
    // Private and Protected
    // ----------------------------------------
    protected ISnappable mSnappedObject;
    protected Vector2F mOffset = Vector2F.Zero;
}

public interface ISnappable
{
    Vector2F Position { get; set; }

    Bound Bound { get; }
}
