/// <summary>
/// Holds a camera position and rotation in one of three modes. In game mode each Frame eases the
/// position toward a target set by GamePos, or snaps there with GameSet. In anim mode it follows a
/// position animator and falls back to game mode when the animator stops, and free mode steers from
/// held keys. After anim or free frames the target is reset to the current position, so returning
/// to game mode doesn't pull the camera back.
/// </summary>
public class RTCamera
{
    /// <summary>
    /// The default is centred on the canvas and pulled back by 0.7 canvas widths along negative z.
    /// </summary>
    public static readonly Vector3F DEFAULT_POS = new Vector3F(0.5f * Core.CanvasW, 0.5f * Core.CanvasH, -0.7f * Core.CanvasW);
    public static readonly Vector3F DEFAULT_ROT = new Vector3F(0.0f, 0.0f, 0.0f);

    public Vector3F Pos { get; private set; } = DEFAULT_POS;
    public Vector3F Rot { get; private set; } = DEFAULT_ROT;

    private Vector3F mForwardVector = Vector3F.Zero;
    private Vector3F mRightVector = Vector3F.Zero;
    private readonly Vector3F mUpVector = new Vector3F(0.0f, 1.0f, 0.0f);

    private enum CameraMode { GAME, FREE, ANIM }
    private CameraMode mMode = CameraMode.GAME;
    public bool Animating { get { return mMode == CameraMode.ANIM; } }

    private V3FAnim mPosAnimator = new V3FAnim();

    private Vector3F mGTPos = DEFAULT_POS; // Game targeted position

    // Game mode, targeting a position
    public void GameSet(Vector3F pos, Vector3F rot)
    {
        Pos = mGTPos = pos;
        Rot = rot;
        mMode = CameraMode.GAME;
    }

    public void GamePos(Vector3F pos)
    {
        mGTPos = pos;
        mMode = CameraMode.GAME;
    }

    // Free camera for debugging
    public void FreeMode()
    {
        mMode = CameraMode.FREE;
    }

    // Animations, paths and things
    public void AnimPos(Vector3F dst, float time, float delay, float exp)
    {
        // The animation starts from the current position.
        mPosAnimator.SetupAndRun(Pos, dst, time, delay, exp, false);
        mMode = CameraMode.ANIM;
    }

    internal void Frame()
    {
        if (mMode == CameraMode.GAME)
        {
            Vector3F delta = mGTPos - Pos;
            float distance = delta.Length;
            // Each frame covers delta/0.3 of the remaining distance, so 100 units at 0.016 s moves
            // about 5.3 units. Within 2 units the camera snaps to the target. The return skips the
            // target reset at the end.
            Pos = distance > 2.0f ? Pos + delta.OfLength(distance / 0.3f * SystemTime.Delta) : mGTPos;
            return;
        }
        else if (mMode == CameraMode.ANIM)
        {
            Pos = mPosAnimator.Animating ? mPosAnimator.Get() : Pos;
            mMode = mPosAnimator.Animating ? CameraMode.ANIM : CameraMode.GAME;
        }
        else if (mMode == CameraMode.FREE)
        {
            float deltaY = Input.Get.IsKeyHold(InputKey.End) ? -1.0f : Input.Get.IsKeyHold(InputKey.Home) ? 1.0f : 0.0f;
            float deltaX = Input.Get.IsKeyHold(InputKey.Left) ? -1.0f : Input.Get.IsKeyHold(InputKey.Right) ? 1.0f : 0.0f;
            // End/Home pitch and Left/Right yaw at one radian per second. Forward follows both
            // angles while right stays horizontal, and vertical movement uses world up. Movement
            // is 250 units per second.
            Rot += new Vector3F(deltaY, deltaX, 0.0f) * SystemTime.Delta;

            float sinX = (float)System.Math.Sin(Rot.x);
            float cosX = (float)System.Math.Cos(Rot.x);
            float sinY = (float)System.Math.Sin(Rot.y);
            float cosY = (float)System.Math.Cos(Rot.y);

            mRightVector = new Vector3F(cosY, 0.0f, -sinY);
            mForwardVector = new Vector3F(sinY * cosX, -sinX, cosY * cosX);
            mForwardVector.Normalize();

            float velocity = SystemTime.Delta * 250.0f;

            float moveZ = Input.Get.IsKeyHold(InputKey.Down) ? -1.0f : Input.Get.IsKeyHold(InputKey.Up) ? 1.0f : 0.0f;
            Pos += mForwardVector * velocity * moveZ;

            float moveX = Input.Get.IsKeyHold(InputKey.A) ? -1.0f : Input.Get.IsKeyHold(InputKey.D) ? 1.0f : 0.0f;
            Pos += mRightVector * velocity * moveX;

            float moveY = Input.Get.IsKeyHold(InputKey.PgDown) ? -1.0f : Input.Get.IsKeyHold(InputKey.Delete) ? 1.0f : 0.0f;
            Pos += mUpVector * velocity * moveY;
        }

        mGTPos = Pos;
    }
}
