/// <summary>
/// Base for per-frame processes that register with Core when constructed; setting Active calls
/// Resume on an off-to-on change and Suspend on an on-to-off change.
/// </summary>
public class SystemProcess {
    private bool mActive = false;
    public bool Active {
        get { return mActive; }
        set {
            if (!mActive & value)
                Resume();
            else if (mActive && !value)
                Suspend();
            mActive = value;
        }
    }

    public SystemProcess() {
        Core.Get.AddSystemProcess(this);
    }

    public virtual void Loop() { }
    
    public virtual void Render() { }

    protected virtual void Suspend() { }

    protected virtual void Resume() { }
} // ~ class SystemProcess
