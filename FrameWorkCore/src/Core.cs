using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Singleton used for the main interface of the game's library:
/// It manages the processes, it contains global states, 
/// it manages the important sub-objects like drawing canvas, renderers, and input handlers.
/// </summary>
public class Core
{
    /// <summary>
    /// Information about the core version
    /// </summary>
    public const string kCoreVersion = "FrameWorkCore v1.5.6";
    /// <summary>
    /// Top-left of the visible canvas area in canvas units; it offsets both the cursor mapping and
    /// CanvasBound.
    /// </summary>
    public Vector2F CanvasOrigin { get; set; } = Vector2F.Zero;
    /// <summary>
    /// Singleton instance
    /// </summary>
    protected static Core sInstance = null;

    /// <summary>
    /// Clear color
    /// </summary>
    protected static RGBColor sClearColor = RGBColor.White;

    // Virtual resolution of the digital canvas
    protected static Vector2F sCanvasResolution = new Vector2F(960.0f, 540.0f);

    /// <summary>
    /// Target device ID (platform specific)
    /// </summary>
    protected string mDeviceId = "n/a";
    /// <summary>
    /// Stays at its default value unless a subclass assigns it.
    /// </summary>
    protected TargetPlatform mTargetPlatform;

    /// <summary>
    /// Untyped values; GetGlobal casts on read, so a key must be read back as the same type it was
    /// stored as.
    /// </summary>
    private Dictionary<string, object> mGlobals = new Dictionary<string, object>();
    /// <summary>
    /// Maps window pixel coordinates to canvas coordinates; it stays identity until
    /// SetRenderWindowForCanvas runs.
    /// </summary>
    private Matrix2D mAbsToCanvasMatrix = Matrix2D.Identity;

    /// <summary>
    /// Process list
    /// Sorted by priority
    /// </summary>
    private List<BaseProcess> mProcesses = new List<BaseProcess>();

    /// <summary>
    /// Resource list
    /// </summary>
    private List<BaseResource> mResources = new List<BaseResource>();

    /// <summary>
    /// SystemProcess list
    /// </summary>
    private List<SystemProcess> mSystemProcesses = new List<SystemProcess>();

    /// <summary>
    /// Deferred so the reload happens at the start of Advance rather than in the middle of a
    /// process loop.
    /// </summary>
    private bool mRestart;

    
    /// <summary>
    /// Set only by Deserialize; while false, game processes and events neither run nor render.
    /// </summary>
    public bool IsRuntime { get; private set; }

    /// <summary>
    /// Write-only from outside; it is read only in Render, together with IsRuntime.
    /// </summary>
    public bool Render3D { private get; set; }

    /// <summary>
    /// Singleton instance accessor
    /// </summary>
    public static Core Get
    {
        // Null until a subclass assigns sInstance, because the constructor is protected and does
        // not set it.
        get { return sInstance; }
    }

    /// <summary>
    /// Write-only; Render uses this color only in runtime mode and clears to white otherwise.
    /// </summary>
    public static RGBColor ClearColor
    {
        set { sClearColor = value; }
    }

    public static Vector2F CanvasSize
    {
        get { return sCanvasResolution; }
        set { sCanvasResolution = value; }
    }

    public static float CanvasW
    {
        get { return sCanvasResolution.x; }
    }

    public static float CanvasH
    {
        get { return sCanvasResolution.y; }
    }

    public Bound CanvasBound
    {
        // Tracks CanvasOrigin, so changing the origin moves the bound without resizing it.
        get { return Bound.FromPositionAndSize(CanvasOrigin, CanvasSize); }
    }

    /// <summary>
    /// Target device ID (platform specific)
    /// </summary>
    public string DeviceID
    {
        get { return mDeviceId; }
    }

    /// <summary>
    /// Target platform
    /// </summary>
    public TargetPlatform Platform
    {
        get { return mTargetPlatform; }
    }
    
    /// <summary>
    /// Clone of mProcesses for reading access
    /// </summary>
    public BaseProcess[] Processes
    {
        // Returns a copy, so a caller can iterate it while processes are added or removed.
        get { return mProcesses.ToArray(); }
    }

    /// <summary>
    /// Clone of mResources for reading access
    /// </summary>
    public BaseResource[] Resources
    {
        // Returns a copy, so changes to the array do not affect the resource list.
        get { return mResources.ToArray(); }
    }
    
    public Vector2F CanvasCursorPos
    {
        // Input.Get.CursorPos is in window coordinates; the matrix maps it through the letterbox
        // scaling into canvas space.
        get { return mAbsToCanvasMatrix.ApplyToPoint(Input.Get.CursorPos); }
    }
    
    internal int ProcessCount
    {
        // Internal count that avoids the array copy made by the Processes property.
        get { return mProcesses.Count; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected Core()
    {
    }

    /// <summary>
    /// Initialization
    /// </summary>
    public virtual void Init()
    {
        // The user profile must be initialized before Loc reads the saved "lang" value from it.
        SystemTime.Init();
        SoundSystem.Init();
        UserProfile.Init();
        Loc.Init();

        // Uses the saved language or, failing that, the OS two-letter code, and falls back to "en"
        // if SetLanguage rejects it.
        if (!Loc.Get.SetLanguage(UserProfile.Get.GetString("lang", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName)))
            Loc.Get.SetLanguage("en");
    }

    /// <summary>
    /// To gracefully quit
    /// </summary>
    public virtual void Quit()
    {
    }

    /// <summary>
    /// For debugging on PC
    /// </summary>
    public virtual void SwitchFullScreen()
    {
    }

    /// <summary>
    /// Restart at next Advance
    /// </summary>
    public void Restart()
    {
        // Only sets a flag; the reload runs in runtime mode on the next Advance call.
        mRestart = true;
    }

    /// <summary>
    /// Every cycle
    /// </summary>
    public void Advance()
    {
        // Reloads the saved state before input and time advance, so the first frame after a
        // restart runs on fresh state.
        if (mRestart)
        {
            mRestart = false;
            Deserialize(true);
        }

        Input.Get.Advance();
        SystemTime.Advance();
        SoundSystem.Get.Advance();

        // Update system process
        foreach (var systemProcess in mSystemProcesses)
        {
            if (systemProcess.Active)
                systemProcess.Loop();
        }

        // Game process cycles
        if (IsRuntime)
        {
            // mProcesses is sorted by descending priority, so higher-priority processes update
            // first. The copy lets a Loop add or remove processes.
            foreach (var process in Processes)
            {
                if (!process.Paused)
                    process.Loop();
            }

            // Event handling
            EventHandler.Get.Frame();
        }

    }

    /// <summary>
    /// Cleanup after advance; from most hidden process to most visible
    /// </summary>
    public void Render()
    {
        // Outside runtime mode the clear color is always white, whatever ClearColor holds.
        Canvas.Get.Clear(IsRuntime ? sClearColor : RGBColor.White);
        // Subclass settings are pushed after the clear and before any draw call.
        SetupBeforeRender();

        if (IsRuntime)
        {
            EventHandler.Get.RenderBeforeScene();
            
            // Iterated in reverse, so the lowest priority is drawn first and the highest priority
            // ends up on top.
            for (int i = mProcesses.Count - 1; i >= 0; i--)
            {
                if (mProcesses[i].DoRender)
                    mProcesses[i].Render();
            }
            
            EventHandler.Get.RenderAfterScene();
        }

        // System processes draw after the game scene, in reverse order of registration, so the
        // first registered draws last.
        for (int i = mSystemProcesses.Count - 1; i >= 0; i--)
        {
            if (mSystemProcesses[i].Active)
                mSystemProcesses[i].Render();
        }

        // The 2D batch is flushed before the optional 3D pass, and both come before Present.
        Canvas.Get.Flush();
        if (IsRuntime && Render3D)
            Canvas.Get.Render3DScene();

        Canvas.Get.Present();
    }

    /// <summary>
    /// Save a snapshot
    /// </summary>
    public void Serialize()
    {
        // The id counter is saved so that ids allocated after a reload do not collide with saved
        // ones.
        BaseObject.SaveMaxId();

        String resourcesFilename = "Resources.state";
        var rscRefl = mResources.ToArray();
        Serialization.SerializeAll(resourcesFilename, rscRefl);

        String processesFilename = "Processes.state";
        var procRefl = mProcesses.ToArray();
        Serialization.SerializeAll(processesFilename, procRefl);

        // The bulk state files are written first, then each process saves its own data.
        mProcesses.ForEach((p) =>
        {
            p.Serialize();
        });
    }

    /// <summary>
    /// Load a snapshot - uses the Factory design pattern
    /// If the game start from creation mode, runtimeMode is set to false.
    /// </summary>
    /// <param name="runtimeMode"></param>
    public void Deserialize(bool runtimeMode)
    {
        // Lists are emptied first; deserializing the state files is expected to re-add objects
        // through AddProcess and AddResource.
        mProcesses.Clear();
        mResources.Clear();

        BaseObject.LoadMaxId();
        // Ids are unlocked while objects are recreated and relocked once loading is complete.
        BaseObject.IdLock = false;
        Serialization.ClearReferenceStore();
        Script.Get.Clear();

        IReflection[] rscRefl;
        Serialization.DeserializeAll("Resources.state", out rscRefl);
        IReflection[] procRefl;
        Serialization.DeserializeAll("Processes.state", out procRefl);
        // Each process was sorted in as it was created, before its id was read.
        SortProcesses();

        // Globals must already hold VariantPID when VariantName is set; a missing process makes
        // this line throw.
        string variantName = GetGlobal<string>("VariantName");
        if (variantName != null)
            GetProcess(GetGlobal<int>("VariantPID")).Variant = variantName;
        
        // Localization is locked outside of runtime mode
        Loc.Get.LocalizationLock = !runtimeMode;

        mProcesses.ForEach((p) =>
        {
            p.Deserialize();
        });

        // Cross-references are resolved only after every process has deserialized, so all targets
        // exist.
        Serialization.ResolveReferences();

        mProcesses.ForEach((p) =>
        {
            p.Init();
        });


        // Nothing may allocate ids after this point unless they are unlocked again.
        BaseObject.IdLock = true;

        IsRuntime = runtimeMode;

        if (runtimeMode)
        {
            mProcesses.ForEach((p) =>
            {
                p.RunTimeInit();
            });

            // A new EventHandler is created on every runtime load, which also resets SystemTime.
            EventHandler.Create();
        }
        else
        {
            // In editing mode no EventHandler exists, so EventHandler.Get is null.
            EventHandler.Destroy();
            MusicPlayer.Get.Reset();
        }
    }

    /// <summary>
    /// Global state i/o
    /// </summary>
    public T GetGlobal<T>(string key)
    {
        object value;
        // A missing key returns default(T); a stored value of another type throws
        // InvalidCastException.
        return (mGlobals.TryGetValue(key, out value) ? (T)value : default(T));
    }

    /// <summary>
    /// Global state i/o
    /// </summary>
    public void SetGlobal(string key, object value)
    {
        mGlobals[key] = value;
    }

    /// <summary>
    /// Returns the process identified by the process Id, or null if not found
    /// </summary>
    public BaseProcess GetProcess(int processId)
    {
        return mProcesses.Find(delegate (BaseProcess process) { return (process.Id == processId); });
    }

    /// <summary>
    /// Returns the process identified by its name, or null if not found
    /// </summary>
    public BaseProcess GetProcess(string processName)
    {
        // Throws if any process checked before a match has a null Name.
        return mProcesses.Find(delegate (BaseProcess process) { return process.Name.Equals(processName); });
    }

    /// <summary>
    /// Returns the process that has type T, or null if not found
    /// </summary>
    public T GetProcess<T>() where T : BaseProcess
    {
        // Returns the first match in priority order when several processes share the type.
        return (T)mProcesses.Find(delegate (BaseProcess process) { return process is T; });
    }
    /// <summary>
    /// Returns the process that has type T and process Id, or null if not found
    /// </summary>
    public T GetProcess<T>(int processId) where T : BaseProcess
    {
        return (T)mProcesses.Find(delegate (BaseProcess process) { return (process.Id == processId) && (process is T); });
    }
    /// <summary>
    /// Returns the process that has type T and process name, or null if not found
    /// </summary>
    public T GetProcess<T>(string processName) where T : BaseProcess
    {
        return (T)mProcesses.Find(delegate (BaseProcess process) { return (process is T) && (process.Name.Equals(processName)); });
    }

    public BaseResource GetResource(int resourceId)
    {
        return mResources.Find(delegate (BaseResource resource) { return resource.Id == resourceId; });
    }
    public BaseResource GetResource(string resourceName)
    {
        return mResources.Find(delegate (BaseResource resource) { return resource.Name.Equals(resourceName); });
    }
    public T GetResource<T>() where T : BaseResource
    {
        return (T)mResources.Find(delegate (BaseResource resource) { return resource is T; });
    }
    public T GetResource<T>(int resourceId) where T : BaseResource
    {
        return (T)mResources.Find(delegate (BaseResource resource) { return (resource.Id == resourceId) && (resource is T); });
    }
    public T GetResource<T>(string resourceName) where T : BaseResource
    {
        return (T)mResources.Find(delegate (BaseResource resource) { return (resource is T) && (resource.Name.Equals(resourceName)); });
    }

    // Element search in processes ---------------------------------------------

    public BaseElement GetElement(int elementId)
    {
        return FindElementInProcesses(p => p.GetElement(elementId));
    }
    public BaseElement GetElement(string elementName)
    {
        return FindElementInProcesses(p => p.GetElement(elementName));
    }
    public T GetElement<T>() where T : BaseElement
    {
        return FindElementInProcesses(p => p.GetElement<T>());
    }
    public T GetElement<T>(int elementId) where T : BaseElement
    {
        return FindElementInProcesses(p => p.GetElement<T>(elementId));
    }
    public T GetElement<T>(string elementName) where T : BaseElement
    {
        return FindElementInProcesses(p => p.GetElement<T>(elementName));
    }
    /// <summary>
    /// Returns the first non-null hit, scanning processes in priority order.
    /// </summary>
    private T FindElementInProcesses<T>(Func<BaseProcess, T> findLambda) where T : BaseElement
    {
        foreach (var process in mProcesses)
        {
            var e = findLambda(process);
            if (e != null)
                return e;
        }

        return null;
    }

    /// <summary>
    /// Returns the Process, Resource or Element identified by the object Id, or null if not found
    /// </summary>
    public BaseObject GetBaseObject(int objectId)
    {
        // Looks up processes, then resources, then elements; the first match wins when ids or
        // names are shared.
        BaseObject obj = GetProcess(objectId);
        obj = (obj == null) ? GetResource(objectId) : obj;
        return (obj != null) ? obj : GetElement(objectId);
    }
    /// <summary>
    /// Returns the Process, Resource or Element identified by its name, or null if not found
    /// </summary>
    public BaseObject GetBaseObject(string objectName)
    {
        BaseObject obj = GetProcess(objectName);
        obj = (obj == null) ? GetResource(objectName) : obj;
        return (obj != null) ? obj : GetElement(objectName);
    }

    /// <summary>
    /// Returns the systemProcess that has type T, or null if not found
    /// </summary>
    public T GetSystemProcess<T>() where T : SystemProcess
    {
        return (T)mSystemProcesses.Find(delegate (SystemProcess systemProcess) { return systemProcess is T; });
    }

    public string GetObjProp(string objName, string prop)
    {
        BaseObject obj = GetBaseObject(objName);
        // Null means either the object is missing or the property lookup failed; both cases are
        // logged the same way.
        string retVal = obj == null ? null : Reflection.GetPropertyStringValue(obj, prop);

        if (retVal == null)
            Logger.Get.ErrorLog("Core.GetObjProp: object or property invalid (obj:" + objName + ",prop:" + prop+")");

        return retVal;
    }

    public T GetObjPropVal<T>(string objName, string prop)
    {
        BaseObject obj = GetBaseObject(objName);
        object val = obj == null ? null : Reflection.GetPropertyValue(obj, prop);

        // A null property value also takes the error path and returns default(T).
        if (val != null && val is T)
            return (T)val;

        Logger.Get.ErrorLog("Core.GetObjPropVal: object or property invalid, or property type does not match (obj:" + objName + ",prop:" + prop + ")");
        return default(T);
    }

    public bool ObjPropEquals(string objName, string prop, string val)
    {
        BaseObject obj = GetBaseObject(objName);
        string objPropVal = obj == null ? null : Reflection.GetPropertyStringValue(obj, prop);

        if (objPropVal == null)
            Logger.Get.ErrorLog("Core.ObjPropEquals: object or property invalid (obj:" + objName + ",prop:" + prop + ")");

        // Throws if val is null; comparison is ordinal, on the string form of the property.
        return obj != null && val.Equals(objPropVal);
    }

    public bool ObjPropValEquals(string objName, string prop, object val)
    {
        BaseObject obj = GetBaseObject(objName);
        object objPropVal = obj == null ? null : Reflection.GetPropertyValue(obj, prop);

        // Throws if val is null; a type mismatch is logged, but the comparison still runs.
        if (objPropVal == null || (val.GetType() != objPropVal.GetType()))
            Logger.Get.ErrorLog("Core.ObjPropValEquals: object or property invalid, or property type does not match (obj:" + objName + ",prop:" + prop + ")");

        return objPropVal != null && val.Equals(objPropVal);
    }

    public bool SetObjProp(string objName, string prop, string val)
    {
        BaseObject obj = GetBaseObject(objName);
        bool ret = obj == null ? false : Reflection.SetPropertyStringValue(obj, prop, val);

        if (!ret)
            Logger.Get.ErrorLog("Core.SetObjProp: object, property or value invalid (obj:" + objName + ",prop:" + prop + ",val:" + val + ")");

        return ret;
    }

    public bool SetObjPropVal(string objName, string prop, object val)
    {
        BaseObject obj = GetBaseObject(objName);
        bool ret = obj == null ? false : Reflection.SetPropertyValue(obj, prop, val);

        if (!ret)
            Logger.Get.ErrorLog("Core.SetObjPropVal: object or property invalid, or property type does not match (obj:" + objName + ",prop:" + prop + ")");

        return ret;
    }

    public void BatchSetElementProp(string elementNamePrefix, string prop, string val)
    {
        BatchActionOnElements<BaseElement>(elementNamePrefix, (BaseElement el) => Reflection.SetPropertyStringValue(el, prop, val));
    }

    public void BatchSetElementPropVal(string elementNamePrefix, string prop, object val)
    {
        BatchActionOnElements<BaseElement>(elementNamePrefix, (BaseElement el) => Reflection.SetPropertyValue(el, prop, val));
    }

    public void BatchSetElementProp<T>(string elementNamePrefix, string prop, string val) where T : BaseElement
    {
        BatchActionOnElements<T>(elementNamePrefix, (BaseElement el) => Reflection.SetPropertyStringValue(el, prop, val));
    }

    public void BatchSetElementPropVal<T>(string elementNamePrefix, string prop, object val) where T : BaseElement
    {
        BatchActionOnElements<T>(elementNamePrefix, (BaseElement el) => Reflection.SetPropertyValue(el, prop, val));
    }

    /// <summary>
    /// Prefix match is case-sensitive and culture-sensitive; an empty prefix matches every element
    /// of type T.
    /// </summary>
    private void BatchActionOnElements<T>(string elementNamePrefix, Func<BaseElement, bool> actionLambda) where T : BaseElement
    {
        foreach (var process in mProcesses)
        {
            foreach (var element in process.mElements)
            {
                if (element.Name.StartsWith(elementNamePrefix) && element is T)
                {
                    bool ret = actionLambda(element);
                    if (!ret)
                        Logger.Get.WarningLog("BatchActionOnElements: action on element '" + element.Name + "' returned false");
                }
            }
        }
    }

    /// <summary>
    /// Callback for process instantiation
    /// </summary>
    /// <param name="p"></param>
    internal void AddProcess(BaseProcess p)
    {
        mProcesses.Add(p);
        // The list is re-sorted on every add, so the order in Advance and Render stays valid.
        SortProcesses();
    }

    public void RemoveProcess(BaseProcess p)
    {
        mProcesses.Remove(p);
        // The callback runs even if p was not in the list.
        p.RemovedCallback();
    }

    /// <summary>
    /// Callback for resource instantiation
    /// </summary>
    /// <param name="r"></param>
    internal void AddResource(BaseResource r)
    {
        mResources.Add(r);
    }

    public void RemoveResource(BaseResource r)
    {
        mResources.Remove(r);
        r.RemovedCallback();
    }

    /// <summary>
    /// Callback for system process instantiation
    /// </summary>
    /// <param name="s"></param>
    internal void AddSystemProcess(SystemProcess s)
    {
        // Not sorted; system processes run in the order they were registered.
        mSystemProcesses.Add(s);
    }
    
    internal void SortProcesses()
    {
        // Higher priority comes first; ties are ordered by ascending Id, so the order stays stable
        // across reloads.
        mProcesses.Sort((p1, p2) => p1.Priority == p2.Priority ? p1.Id - p2.Id : p2.Priority - p1.Priority);
    }

    /// <summary>
    /// Compute the inverse of the render matrix and the digital canvas projection matrix,
    /// to be used for cursor position.
    /// Writes the canvas render projection matrices
    /// </summary>
    /// <param name="origin">Render window origin</param>
    /// <param name="size">Render window size</param>
    protected void SetRenderWindowForCanvas(Vector2F origin, Vector2F size)
    {
        // Example: a 960x540 canvas has aspect 1.78; a 1000x1000 window has 1.0, so it is fit to
        // width at 1000x562.5 with bands above and below.
        float targetAspectRatio = sCanvasResolution.x / sCanvasResolution.y;
        float currentAspectRatio = size.x / size.y;

        // Scaled real dimensions of the canvas, no black borders
        Vector2F scaledSize = Vector2F.Zero;
        // A window narrower than the canvas is fitted by width; otherwise it is fitted by height,
        // with side bars.
        if (targetAspectRatio > currentAspectRatio)
        {
            scaledSize.x = size.x;
            scaledSize.y = sCanvasResolution.y * (size.x / sCanvasResolution.x);
        }
        else
        {
            scaledSize.y = size.y;
            scaledSize.x = sCanvasResolution.x * (size.y / sCanvasResolution.y);
        }

        // The scaled render area
        Vector2F renderOrigin = origin + new Vector2F(0.5f * (size.x - scaledSize.x), 0.5f * (size.y - scaledSize.y));

        // Conversion absolute screen coordinates -> relative to renderOrigin of scaled canvas
        Matrix2D absToRelScreen = Matrix2D.Translation(-renderOrigin);

        // Scaling from screen to canvas coordinates
        Matrix2D scaleRelScreenToRelCanvas = Matrix2D.Scale(sCanvasResolution.x / scaledSize.x);

        // Translation from canvas coordinates to absolute canvas cursor coordinate system
        Matrix2D relCanvasToAbsCanvas = Matrix2D.Translation(CanvasOrigin);

        // Saving the transformation from absolute screen to canvas coordinates
        mAbsToCanvasMatrix = relCanvasToAbsCanvas * scaleRelScreenToRelCanvas * absToRelScreen;

        // Writing projection matrices
        Canvas.Get.SetCanvasProjection(CanvasOrigin, sCanvasResolution, renderOrigin, scaledSize);
    }
    
    /// <summary>
    /// Callback to push all the settings to the canvas before every render; can be overridden
    /// </summary>
    protected virtual void SetupBeforeRender()
    { }
}
