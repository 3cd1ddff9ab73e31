/// <summary>
/// A box moved each loop by the collision world's CastBox using its speed. Its speed gains 981
/// units per second per second while no floor is found under it, and is zeroed once one is.
/// </summary>
public class RTDynamicBox : RTBox
{
    protected override bool CanLoop { get { return true; } }

    public void AddSpeed(Vector2F speedV)
    {
        mSpeed += speedV;
    }

    protected override void DoLoop()
    {
        // CastBox takes the speed by ref, so it can change it before the floor check.
        mScene.CollisionWorld.CastBox(this, ref mSpeed, SystemTime.Delta);
        if (mScene.CollisionWorld.GetFloor(this) != null)
        {
            mSpeed = Vector2F.Zero;
        }
        else
        {
            mSpeed += new Vector2F(0.0f, 981.0f * SystemTime.Delta);
        }
        base.DoLoop();
    }

    private Vector2F mSpeed = Vector2F.Zero;
}
