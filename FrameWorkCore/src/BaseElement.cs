/// <summary>
/// Base for elements a process drives. Loop and Render call DoLoop and DoRender only when two flags
/// are both true. The context flags, Loopable and Renderable, default to true. The opt-in flags,
/// CanLoop and CanRender, default to false, so a subclass must turn them on. RunTimeInit and the
/// add/remove hooks are empty by default.
/// </summary>
public class BaseElement : BaseObject
{
    protected override bool HidePriority { get { return true; } }

    protected virtual bool Loopable { get { return true; } }
    protected virtual bool Renderable { get { return true; } }

    protected virtual bool CanLoop { get { return false; } }
    protected virtual bool CanRender { get { return false; } }

    public string UserString { get; set; } = string.Empty;
    public int UserInt { get; set; }
    public BaseProcess Process { get; internal set; }
    /// <summary>
    /// The setter stores the value first and then asks the owning process to re-place the element
    /// by priority. With no process, only the value changes.
    /// </summary>
    public int Priority
    {
        get { return mPriority; }
        set
        {
            mPriority = value;
            if (Process != null) { Process.PlaceElementAccordingToPriority(this); }
        }
    }

    // after construction
    protected internal virtual void RunTimeInit() { }

    // loop
    internal void Loop() { if (Loopable && CanLoop) { DoLoop(); } }
    /// <summary>
    /// Subclasses narrow Renderable by context and enable CanRender to opt in; both must hold
    /// before DoRender runs.
    /// </summary>
    internal void Render() { if (Renderable && CanRender) { DoRender(); } }

    // editor support
    public virtual void EditorRender() { }

    // children
    protected virtual void DoLoop() { }
    protected virtual void DoRender() { }

    // callback
    protected internal virtual void WasAddedToProcess() { }
    protected internal virtual void WillBeRemovedFromProcess() { }

    private int mPriority;
}
