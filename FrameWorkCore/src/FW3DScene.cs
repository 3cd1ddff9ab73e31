/*
 * Moves a 3D camera from keyboard and mouse input each frame while active, and sends its position
 * and orientation to the native renderer. Setting Active also switches the core's 3D rendering,
 * and the per-frame loop runs only while Active is true.
 */
using System.Runtime.InteropServices;

public class FW3DScene : BaseElement
{
    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern void D3DSet3DCamera(float x, float y, float z, float dirX, float dirY, float dirZ, float upX, float upY, float upZ);

    private bool mActive = false;
    public bool Active { get { return mActive; } set { mActive = value; Core.Get.Render3D = value; } }

    protected override bool CanLoop { get { return Active; } }

    private static readonly float CAMERA_MOVE_SPEED = 3.0f;
    private static readonly float CAMERA_SENSITIVITY = 0.2f;

    private Vector3F mCamPos = Vector3F.Zero;
    private Vector3F mCamRight = new Vector3F(1.0f, 0.0f, 0.0f);
    private Vector3F mCamDir = new Vector3F(0.0f, 0.0f, 1.0f);
    private Vector3F mCamUp = new Vector3F(0.0f, 1.0f, 0.0f);

    protected override void DoLoop()
    {
        // Arrow keys move along the view and right vectors at 3 units per second, scaled by frame
        // time. At 0.016 s per frame that is 0.048 units.
        if (Input.Get.IsKeyHold(InputKey.Up)) mCamPos += mCamDir * SystemTime.Delta * CAMERA_MOVE_SPEED;
        if (Input.Get.IsKeyHold(InputKey.Down)) mCamPos -= mCamDir * SystemTime.Delta * CAMERA_MOVE_SPEED;
        if (Input.Get.IsKeyHold(InputKey.Right)) mCamPos += mCamRight * SystemTime.Delta * CAMERA_MOVE_SPEED;
        if (Input.Get.IsKeyHold(InputKey.Left)) mCamPos -= mCamRight * SystemTime.Delta * CAMERA_MOVE_SPEED;

        float camOrbitDeltaX = Input.Get.MouseMove.x * CAMERA_SENSITIVITY * SystemTime.Delta;
        // Mouse x yaws the view around up, and right is then rebuilt as up × dir. Mouse y then
        // pitches around the new right, and up is rebuilt as dir × right. Normalizing after each
        // step keeps the basis unit length, so rounding error doesn't build up over frames.
        mCamDir = mCamDir.Rotate(mCamUp, camOrbitDeltaX);
        mCamRight = mCamUp.Cross(mCamDir);
        mCamRight.Normalize();
        mCamDir.Normalize();

        float camOrbitDeltaY = Input.Get.MouseMove.y * CAMERA_SENSITIVITY * SystemTime.Delta;
        mCamDir = mCamDir.Rotate(mCamRight, camOrbitDeltaY);
        mCamUp = mCamDir.Cross(mCamRight);
        mCamUp.Normalize();
        mCamDir.Normalize();

        D3DSet3DCamera(mCamPos.x, mCamPos.y, mCamPos.z, mCamDir.x, mCamDir.y, mCamDir.z, mCamUp.x, mCamUp.y, mCamUp.z);
    }
}
