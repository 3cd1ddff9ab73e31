/*
 * A point light in the native ray-traced scene, placed at the bound's centre at height PosZ.
 * Adding the element creates the light through RTAddLight. Setting PosZ, Color or Intensity, or
 * changing the bound, marks it dirty. The next loop then sends position, colour and intensity with
 * RTUpdateLight and clears the flag. A light with no changes skips its loop.
 */
using System.Runtime.InteropServices;

public class RTLight : RTElement
{
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int RTAddLight(int sceneHandle, float posX, float posY, float posZ, int color, float intensity, float attenuationHDist);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTRemoveLight(int sceneHandle, int lightHandle);

    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RTUpdateLight(int sceneHandle, int lightHandle, float posX, float posY, float posZ, int color, float intensity);

    protected override bool CanLoop { get { return mDirty; } }

    public float PosZ
    {
        get { return mPosZ; }
        set { mPosZ = value; mDirty = true; }
    }

    public RGBColor Color
    {
        get { return mColor; }
        set { mColor = value; mDirty = true; }
    }

    public float Intensity
    {
        get { return mIntensity; }
        set { mIntensity = value; mDirty = true; }
    }

    /// <summary>
    /// Only passed when the light is created. Its setter does not mark the light dirty, and
    /// RTUpdateLight takes no attenuation.
    /// </summary>
    public float AttenuationHDist { get; set; } = 300.0f;

    public RTLight()
    {
        Size = new Vector2F(12.0f, 12.0f);
        Pivot = Pivot.CENTER;
    }

    protected override int AddRTElementToSceneAndReturnHandle()
    {
        return RTAddLight(mScene.SceneHandle, Bound.Center.x, Bound.Center.y, PosZ, mColor.ToInt(), mIntensity, AttenuationHDist);
    }

    protected override void RemoveRTElementFromScene()
    {
        RTRemoveLight(mScene.SceneHandle, mHandle);
    }

    protected override void DoLoop()
    {
        RTUpdateLight(mScene.SceneHandle, mHandle, Bound.Center.x, Bound.Center.y, PosZ, mColor.ToInt(), mIntensity);
        mDirty = false;
    }

    private float mPosZ = 0.0f;
    private RGBColor mColor = RGBColor.White;
    private float mIntensity = 0.4f;
}
