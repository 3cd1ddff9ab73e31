using System.Reflection;

/// <summary>
/// Subclass this and assign Factory to supply a derived EventHandler; Factory must be set before
/// any runtime Deserialize.
/// </summary>
public class EventHandlerFactory
{
    /// <summary>
    /// Accessor for the factory singleton.
    /// The factory can be changed to insert children classes at runtime.
    /// </summary>
    private static EventHandlerFactory sFactory;
    /// <summary>
    /// Accessor for the factory singleton.
    /// The factory can be changed to insert children classes at runtime.
    /// </summary>
    public static EventHandlerFactory Factory
    {
        get
        {
            return sFactory;
        }
        set
        {
            sFactory = value;
        }
    }

    /// <summary>
    /// Create a new EventHandler class
    /// </summary>
    public virtual EventHandler Create()
    {
        return new EventHandler();
    }
}

public class EventHandler
{
    private static EventHandler sInstance;
    public static EventHandler Get { get { return sInstance; } }

    internal static void Create()
    {
        // Throws if Factory is null.
        sInstance = EventHandlerFactory.Factory.Create();
        // Game time restarts with each new handler, that is, on every runtime load.
        SystemTime.Reset();
    }

    internal static void Destroy()
    {
        sInstance = null;
    }

    /// <summary>
    /// Handle event by calling the method "E" + name if it exists in this class,
    /// and the script function of that name if one exists
    /// </summary>
    /// <param name="name"></param>
    /// <param name="sender"></param>
    public virtual void Event(string name, BaseObject sender)
    {
        // Null or empty names are ignored silently.
        if (name == null || name.Length == 0)
            return;
        
        Logger.Get.VerboseLog("Event invoked: " + name);

        // Call method if one exists.
        MethodInfo method = this.GetType().GetMethod("E" + name, new System.Type[] {typeof(BaseObject)});
        // The method must be public, named "E" plus the event name, and take exactly one
        // BaseObject.
        if (method != null)
            method.Invoke(this, new object[] { sender });

        // Call script if one exists.
        if (Script.Get.HasFunction(name))
            Script.Get.Run(name, sender);
    }

    /// <summary>
    /// Hook for subclasses; the base does nothing.
    /// </summary>
    public virtual void ScriptCallback(string name, BaseObject sender, string[] parameters)
    { }

    public virtual void Frame()
    { }

    public virtual void RenderBeforeScene()
    { }

    public virtual void RenderAfterScene()
    { }
}
