/*
 * Adds a box to a native scene, centred on the element's bound in x and y and placed at PosZ in
 * depth, and optionally registers it for collision. Texture, specular and reflection settings
 * choose faces by letters from FACESTR and are applied only when the box is added. After that,
 * only position changes are pushed, when PosZ marks the element dirty.
 */
using System.Runtime.InteropServices;

public class RTBox : RTElement
{
    public static readonly int IDX_FACE_LEFT = 0;
    public static readonly int IDX_FACE_RIGHT = 1;
    public static readonly int IDX_FACE_UP = 2;
    public static readonly int IDX_FACE_DOWN = 3;
    public static readonly int IDX_FACE_FRONT = 4;
    public static readonly int IDX_FACE_BACK = 5;
    /// <summary>
    /// Each face owns the bit at its index, so MASK_FACE_ALL is 63.
    /// </summary>
    public static readonly int MASK_FACE_LEFT = 1 << IDX_FACE_LEFT;
    public static readonly int MASK_FACE_RIGHT = 1 << IDX_FACE_RIGHT;
    public static readonly int MASK_FACE_UP = 1 << IDX_FACE_UP;
    public static readonly int MASK_FACE_DOWN = 1 << IDX_FACE_DOWN;
    public static readonly int MASK_FACE_FRONT = 1 << IDX_FACE_FRONT;
    public static readonly int MASK_FACE_BACK = 1 << IDX_FACE_BACK;
    public static readonly int MASK_FACE_ALL = MASK_FACE_LEFT | MASK_FACE_RIGHT | MASK_FACE_UP | MASK_FACE_DOWN | MASK_FACE_FRONT | MASK_FACE_BACK;
    /// <summary>
    /// Character i names the face with index i, in the order left, right, up, down, front, back.
    /// </summary>
    public static readonly string FACESTR = "LRUDFB";

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int RTAddBox(int sceneHandle, float posX, float posY, float posZ, float sizeX, float sizeY, float sizeZ, int color, int cluster, int texture, int textureFaceMask);

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTRemoveObject(int sceneHandle, int objectHandle);

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTSetObjectPos(int sceneHandle, int objectHandle, float posX, float posY, float posZ);

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTSetObjectSpecular(int sceneHandle, int objectHandle, int polyIndex, float specularConstant, float specularSharpness);

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTSetObjectReflection(int sceneHandle, int objectHandle, int polyIndex, float reflectionConstant);

    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void RTSetObjectTexture(int sceneHandle, int objectHandle, int polyIndex, int texture);

    protected override bool HideSizeAndPivot { get { return false; } }

    public float SizeZ { get; set; } = 100.0f;
    public RGBColor Color { get; set; } = RGBColor.White;
    public bool Collidable { get; set; } = true;


    protected override bool CanLoop { get { return mDirty; } }

    public float PosZ { get { return mPosZ; } set { mPosZ = value; mDirty = true; } }

    public float SpecK { get; set; }
    public float SpecSharp { get; set; } = 10.0f;
    public string SpecFaces { get; set; } = string.Empty;
    public float RefK { get; set; }
    public string RefFaces { get; set; } = string.Empty;

    public string Texture { get; set; } = string.Empty;
    public string TexFaces { get; set; } = string.Empty;

    protected override int AddRTElementToSceneAndReturnHandle()
    {
        if (Collidable)
            mScene.CollisionWorld.AddObject(this);

        // The texture mask stays 0 when Texture is empty or the scene returns -1, so no face is
        // textured. For example, TexFaces "UD" sets bits 2 and 3, giving 12.
        int faceMask = 0;

        int tex = Texture.Length > 0 ? mScene.GetRTTextureFromFile(Texture) : -1;
        if (tex != -1)
        {
            for (int i = 0; i < 6; i++)
            {
                if (TexFaces.IndexOf(FACESTR[i]) >= 0)
                    faceMask |= 1 << i;
            }
        }

        // Sizes are passed as half extents, so a SizeX of 100 sends 50.
        int handle = RTAddBox(mScene.SceneHandle, Bound.Center.x, Bound.Center.y, PosZ, 0.5f * SizeX, 0.5f * SizeY, 0.5f * SizeZ, Color.ToInt(), Cluster, tex, faceMask);

        // Specular and reflection need the new handle, so they are set per face after the box
        // exists.
        for (int i = 0; i < 6; i++)
        {
            if (SpecFaces.IndexOf(FACESTR[i]) >= 0)
                RTSetObjectSpecular(mScene.SceneHandle, handle, i, SpecK, SpecSharp);
            if (RefFaces.IndexOf(FACESTR[i]) >= 0)
                RTSetObjectReflection(mScene.SceneHandle, handle, i, RefK);
        }

        return handle;
    }

    protected override void RemoveRTElementFromScene()
    {
        // Collidable is read again here, so this removal pairs with the earlier add only if
        // Collidable has kept its value.
        if (Collidable)
            mScene.CollisionWorld.RemoveObject(this);

        RTRemoveObject(mScene.SceneHandle, mHandle);
    }

    /// <summary>
    /// Only the position is resent; x and y come from the bound centre, as at add time.
    /// </summary>
    protected override void DoLoop()
    {
        RTSetObjectPos(mScene.SceneHandle, mHandle, Bound.Center.x, Bound.Center.y, PosZ);
        mDirty = false;
    }

    /// <summary>
    /// Backing field for PosZ. Its setter marks the box dirty so that DoLoop runs.
    /// </summary>
    private float mPosZ;
}
