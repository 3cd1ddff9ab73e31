/// <summary>
/// Base for elements mirrored into a native ray-traced scene. When added to an RTScene, it asks its
/// subclass to create the native object and keeps the returned handle. On removal, it asks the
/// subclass to delete that object and forgets the scene. Elements outside an RTScene are not
/// loopable.
/// </summary>
public class RTElement : BaseElement
{
    public int Cluster { get; set; }

    protected int mHandle = -1;
    protected bool mDirty = true;
    protected RTScene mScene;

    protected RTElement()
    { }

    protected internal override void WasAddedToProcess()
    {
        mScene = Process as RTScene;
        if (mScene != null)
        {
            mHandle = AddRTElementToSceneAndReturnHandle();
        }
    }

    protected internal override void WillBeRemovedFromProcess()
    {
        if (mScene != null)
        {
            RemoveRTElementFromScene();
            mHandle = -1;
            mScene = null;
        }
    }

    protected override bool Loopable { get { return mScene != null; } }

    protected override void BoundUpdated()
    {
        // Any bound change marks the element dirty, so subclasses can push the new position.
        mDirty = true;
    }

    protected virtual int AddRTElementToSceneAndReturnHandle() { return -1; }
    protected virtual void RemoveRTElementFromScene() { }
}
