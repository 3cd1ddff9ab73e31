/*
 * Owns one native ray-traced scene, created at 320 by 240 when the object is built and destroyed
 * from the finalizer. Each loop runs the base process loop, advances the camera, then calls
 * Refresh. Refresh sends the camera pose, updates the native scene, and feeds the returned figure
 * into an averaging sampler shown in the profiler. Render draws the scene into the WindowPos and
 * WindowSize rectangle before calling base.Render. Textures are uploaded once per name and their
 * native handles cached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class RTScene : BaseProcess
{
    public int SceneHandle { get; } = -1;
    public RTCamera Camera { get; } = new RTCamera();
    public Vector2F WindowPos { get; set; } = new Vector2F(0.0f, 0.0f);
    public Vector2F WindowSize { get; set; } = new Vector2F(320.0f, 240.0f);
    public CollisionWorld CollisionWorld { get; private set; } = new CollisionWorld();
    public Vector2I Resolution
    {
        get { return mRenderResolution; }
        // Setting Resolution resizes the native scene immediately, even when the value is
        // unchanged.
        set { mRenderResolution = value; RTResizeScene(SceneHandle, mRenderResolution.x, mRenderResolution.y); }
    }

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int RTCreateScene(int width, int height);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTDestroyScene(int sceneHandle);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern float RTUpdateScene(int sceneHandle);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTRenderScene(int sceneHandle, float x, float y, float w, float h);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTResizeScene(int sceneHandle, int newWidth, int newHeight);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTSetCamera(int sceneHandle, float x, float y, float z, float pitch, float yaw, float roll);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int RTAddTexture(int sceneHandle, int w, int h, Int64 pData);

    public RTScene()
    {
        // SceneHandle is fixed for the object's lifetime, and the RT elements pass it with every
        // native call.
        SceneHandle = RTCreateScene(mRenderResolution.x, mRenderResolution.y);
    }

    /// <summary>
    /// The native scene is destroyed only when this finalizer runs, so its lifetime follows garbage
    /// collection.
    /// </summary>
    ~RTScene()
    {
        RTDestroyScene(SceneHandle);
    }

    protected internal override void Loop()
    {
        base.Loop();
        Camera.Frame();
        Refresh();
    }

    public void Refresh()
    {
        RTSetCamera(SceneHandle, Camera.Pos.x, Camera.Pos.y, Camera.Pos.z, Camera.Rot.x, Camera.Rot.y, Camera.Rot.z);
        // The returned figure is averaged by the sampler and shown with one decimal, so an average
        // of 12.34 appears as "RTPerf: 12.3 MRays/sec".
        float megaRaysPerSec = RTUpdateScene(SceneHandle);
        mRTPerfSampler.Sample(megaRaysPerSec);
        Profiler.SetCustomString("RT", "RTPerf: " + mRTPerfSampler.GetAvgVal().ToString("f1") + " MRays/sec");
    }

    protected internal override void Render()
    {
        RTRenderScene(SceneHandle, WindowPos.x, WindowPos.y, WindowSize.x, WindowSize.y);
        base.Render();
    }

    /// <summary>
    /// A file that fails to load returns -1 and is not cached, so the next call tries to load the
    /// file again.
    /// </summary>
    public int GetRTTextureFromFile(string path)
    {
        if (!mTextures.ContainsKey(path))
        {
            int w, h;
            byte[] data = Canvas.Get.GetImagePixels(path, out w, out h);
            if (data == null)
            {
                return -1;
            }
            return GetRTTextureFromMemory(path, w, h, data);
        }
        return mTextures[path];
    }

    public int GetRTTextureFromMemory(string name, int w, int h, System.Array data)
    {
        // Keyed by name alone, so a second call with the same name but different data returns the
        // first handle.
        if (!mTextures.ContainsKey(name))
        {
            // Pins the array so its address stays fixed while RTAddTexture receives the pointer,
            // then frees the pin straight after.
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            mTextures[name] = RTAddTexture(SceneHandle, w, h, pin.AddrOfPinnedObject().ToInt64());
            pin.Free();
        }
        return mTextures[name];
    }

    private Vector2I mRenderResolution = new Vector2I(320, 240);
    private readonly FloatValSampler mRTPerfSampler = new FloatValSampler(1.0f);
    /// <summary>
    /// Maps a file path or a caller-given name to a native texture handle; both share one key
    /// space.
    /// </summary>
    readonly Dictionary<string, int> mTextures = new Dictionary<string, int>();
}
