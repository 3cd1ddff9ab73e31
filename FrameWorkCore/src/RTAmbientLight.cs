/*
 * Sends a scene's ambient light to the native renderer after its color, base intensity or named
 * contributions change. It pushes once at runtime init and then once on each dirty frame.
 */
using System.Collections.Generic;

using System.Runtime.InteropServices;

public class RTAmbientLight : RTElement
{
    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTSetAmbientLight(int sceneHandle, int color, float intensity);

    private Dictionary<string, float> mAmbientContributions = new Dictionary<string, float>();

    protected override bool CanLoop { get { return mDirty; } }

    private RGBColor mColor = RGBColor.White;
    public RGBColor Color { get { return mColor; } set { mColor = value; mDirty = true; } }

    private float mIntensity = 0.4f;
    public float Intensity { get { return mIntensity; } set { mIntensity = value; mDirty = true; } }

    public RTAmbientLight()
    {
        Size = new Vector2F(10, 10);
    }

    protected internal override void RunTimeInit()
    {
        Refresh();
    }

    /// <summary>
    /// Each source holds one value, so setting the same source again replaces it.
    /// </summary>
    public void SetContribution(string source, float intensity)
    {
        mAmbientContributions[source] = intensity;
        mDirty = true;
    }

    public void Refresh()
    {
        // Net intensity is the base plus every contribution, e.g. 0.4 + 0.2 + 0.1 = 0.7. It is
        // sent with the color packed as an int.
        float net = mIntensity;
        foreach (KeyValuePair<string, float> pair in mAmbientContributions)
        {
            net += pair.Value;
        }
        RTSetAmbientLight(mScene.SceneHandle, mColor.ToInt(), net);
    }

    protected override void DoLoop()
    {
        Refresh();
        mDirty = false;
    }
}
