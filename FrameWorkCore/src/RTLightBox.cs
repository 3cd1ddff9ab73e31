/*
 * A light that is also drawn as a glowing box in the native scene. On creation it adds a box at
 * the light's position, with half-extents of half of SizeX, SizeY and SizeZ. It then sets the
 * box's glow to Color scaled by Intensity, turns off shadow casting for it, and creates the light
 * itself through the base call. Each dirty loop refreshes the glow and box position before the
 * base sends the light update, and removal deletes the box before the light.
 */
using System.Runtime.InteropServices;

public class RTLightBox : RTLight
{
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int RTAddBox(int sceneHandle, float posX, float posY, float posZ, float sizeX, float sizeY, float sizeZ, int color, int cluster, int texture, int textureFaceMask);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTSetObjectGlowColor(int sceneHandle, int objectHandle, int color);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTSetObjectAvoidCastShadows(int sceneHandle, int objectHandle, bool flag);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTRemoveObject(int sceneHandle, int objectHandle);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTSetObjectPos(int sceneHandle, int objectHandle, float posX, float posY, float posZ);

    public float SizeZ { get; set; } = 8.0f;

    public RTLightBox()
    {
        Size = new Vector2F(8.0f, 8.0f);
        Pivot = Pivot.CENTER;
    }

    protected override int AddRTElementToSceneAndReturnHandle()
    {
        // Passes half sizes, so an 8-unit box is sent as 4. The texture argument is -1, the same
        // value GetRTTextureFromFile returns when nothing loads.
        mBoxHandle = RTAddBox(
            mScene.SceneHandle, 
            Bound.Center.x, 
            Bound.Center.y, 
            PosZ, 
            0.5f * SizeX,
            0.5f * SizeY,
            0.5f * SizeZ,
            Color.ToInt(),
            Cluster,
            -1,
            0);
        // The glow is the colour vector multiplied by Intensity, so white at 0.4 glows at 0.4 of
        // white.
        RTSetObjectGlowColor(
            mScene.SceneHandle,
            mBoxHandle,
            (new RGBColor(Color.ToV3F() * Intensity)).ToInt());
        RTSetObjectAvoidCastShadows(mScene.SceneHandle, mBoxHandle, true);
        // The base call creates the light and returns its handle, which becomes mHandle. The box
        // handle is kept separately in mBoxHandle.
        return base.AddRTElementToSceneAndReturnHandle();
    }

    protected override void RemoveRTElementFromScene()
    {
        RTRemoveObject(mScene.SceneHandle, mBoxHandle);
        base.RemoveRTElementFromScene();
        mBoxHandle = -1;
    }

    protected override void DoLoop()
    {
        RTSetObjectGlowColor(
            mScene.SceneHandle, 
            mBoxHandle, 
            (new RGBColor(Color.ToV3F() * Intensity)).ToInt());
        // Only position and glow are refreshed here; size changes after creation are not sent.
        RTSetObjectPos(mScene.SceneHandle, mBoxHandle, Bound.Center.x, Bound.Center.y, PosZ);
        base.DoLoop();
    }

    protected override bool HideSizeAndPivot { get { return false; } }

    private int mBoxHandle = -1;
}
