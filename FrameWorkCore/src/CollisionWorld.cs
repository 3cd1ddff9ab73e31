/*
 * Moves axis-aligned boxes through a shared set of collidable ISnappable objects without passing
 * through each other. CastBox clips a move against every other registered box, keeps the nearest
 * hit, moves the box up to that point, and then keeps only the part of the move along the wall it
 * hit. BoxVsBoxHitCheck does the single-pair sweep: it tests the horizontal faces first and the
 * vertical faces only if there is no horizontal hit. GetFloor finds a box whose top edge touches
 * the bottom edge of the given box.
 */
using System;
using System.Collections.Generic;

public class CollisionWorld
{
	public enum HitType
	{
		NO_HIT,
		HORIZONTAL_HIT,
		VERTICAL_HIT
	}
	/// <summary>
	/// Registered boxes kept in insertion order, with no duplicates; every query skips the box
	/// being tested.
	/// </summary>
	private readonly List<ISnappable> mCollisionBoxes = new List<ISnappable>();

	public void AddObject(ISnappable obj)
	{
		if(!mCollisionBoxes.Contains(obj))
		{
			mCollisionBoxes.Add(obj);
		}
	}
	public void RemoveObject(ISnappable obj)
	{
		if(mCollisionBoxes.Contains(obj))
		{
			mCollisionBoxes.Remove(obj);
		}
	}
	public void SetCollidable(ISnappable obj, bool collidable)
	{
		if(collidable)
		{
			AddObject(obj);
		}
		else
		{
			RemoveObject(obj);
		}
	}
	public ISnappable GetFloor(ISnappable box)
	{
		Bound bound1 = box.Bound;
		foreach(ISnappable b in mCollisionBoxes)
		{
			if(box != b)
			{
				Bound bound2 = b.Bound;
				// Returns the first registered box whose minY is within 0.01 of this box's maxY
				// and whose x-range overlaps it; edges that only touch do not count.
				if(Math.Abs(bound1.maxY - bound2.minY) < 0.01f && bound1.maxX > bound2.minX && bound1.minX < bound2.maxX)
				{
					return b;
				}
			}
		}
		return null;
	}
	public bool CheckHit(ISnappable boxToCast, Vector2F moveVec)
	{
		return CastBox(boxToCast, ref moveVec, ref moveVec);
	}
	/// <summary>
	/// Moves the box by speed times time. Both CastBox calls are needed: the first stops at the
	/// nearest hit and leaves the slide along that wall, and the second moves that slide. Speed on
	/// the blocked axis is zeroed.
	/// </summary>
	public void CastBox(ISnappable boxToCast, ref Vector2F speed, float time)
	{
		Vector2F moveVec = time * speed;
		CastBox(boxToCast, ref moveVec, ref speed);
		CastBox(boxToCast, ref moveVec, ref speed);
	}
	private bool CastBox(ISnappable boxToCast, ref Vector2F moveVec, ref Vector2F speed)
	{
		// Moves shorter than 0.01 (squared length below 0.0001) are dropped, so moveVec and speed
		// are left unchanged.
		if(moveVec.SqLength < 0.0001f)
		{
			return false;
		}
		Vector2F hitMoveVec = moveVec;
		Bound bound = boxToCast.Bound;
		float minSqDist = float.MaxValue;
		CollisionWorld.HitType type = CollisionWorld.HitType.NO_HIT;
		foreach(ISnappable box in mCollisionBoxes)
		{
			if(boxToCast != box)
			{
				Vector2F boxHitMoveVec = moveVec;
				CollisionWorld.HitType boxHitType = CollisionWorld.BoxVsBoxHitCheck(bound, ref boxHitMoveVec, box.Bound);
				if(boxHitType != CollisionWorld.HitType.NO_HIT)
				{
					float sqDist = boxHitMoveVec.SqLength;
					// When several boxes are hit, the one with the shortest clipped move wins, and
					// only its hit type decides what remains of the move.
					if(sqDist < minSqDist)
					{
						hitMoveVec = boxHitMoveVec;
						minSqDist = sqDist;
						type = boxHitType;
					}
				}
			}
		}
		boxToCast.Position += hitMoveVec;
		// Example: move (1, 0.2) clipped to (0.5, 0.1) by a horizontal hit leaves (0, 0.1) to
		// slide vertically. With no hit, the whole move is done and nothing remains.
		moveVec = (type == CollisionWorld.HitType.HORIZONTAL_HIT) ? new Vector2F(0.0f, moveVec.y - hitMoveVec.y) : ((type == CollisionWorld.HitType.VERTICAL_HIT) ? new Vector2F(moveVec.x - hitMoveVec.x, 0.0f) : Vector2F.Zero);
		speed.x = (type == CollisionWorld.HitType.HORIZONTAL_HIT) ? 0.0f : speed.x;
		speed.y = (type == CollisionWorld.HitType.VERTICAL_HIT) ? 0.0f : speed.y;
		return type != CollisionWorld.HitType.NO_HIT;
	}

	public static CollisionWorld.HitType BoxVsBoxHitCheck(Bound boxToCast, ref Vector2F castVec, Bound targetBox)
	{
		CollisionWorld.HitType result = CollisionWorld.HitType.NO_HIT;
		if(castVec.x != 0.0f)
		{
			// Gap from the leading face of the moving box to the near face of the target, e.g.
			// moving right: target minX 1.5 minus box maxX 1 gives 0.5.
			float castVecComponentX = (castVec.x > 0.0f) ? (targetBox.minX - boxToCast.maxX) : (targetBox.maxX - boxToCast.minX);
			// The hit counts only if the gap is shorter than the move. The ±0.001 tolerance lets a
			// box that is already touching or barely overlapping still register as a hit.
			if((castVec.x > 0.0f && castVecComponentX < castVec.x && castVecComponentX > -0.001f) || (castVec.x < 0.0f && castVecComponentX > castVec.x && castVecComponentX < 0.001f))
			{
				// Box minY at the moment of contact, found by scaling castVec.y by the fraction of
				// x travelled: 0 + 0.2 * (0.5 / 1) = 0.1. The box must then overlap the target
				// vertically.
				float castVecComponentY = boxToCast.minY + castVec.y * (castVecComponentX / castVec.x);
				if(castVecComponentY < targetBox.maxY && (castVecComponentY + boxToCast.Height) > targetBox.minY)
				{
					castVec = new Vector2F(castVecComponentX, (castVecComponentY - boxToCast.minY));
					result = CollisionWorld.HitType.HORIZONTAL_HIT;
				}
			}
		}
		// The vertical test mirrors the horizontal one. It runs only when there is no horizontal
		// hit, so a corner contact is reported as horizontal.
		if(result == CollisionWorld.HitType.NO_HIT && castVec.y != 0.0f)
		{
			float castVecComponentY = (castVec.y > 0.0f) ? (targetBox.minY - boxToCast.maxY) : (targetBox.maxY - boxToCast.minY);
			if((castVec.y > 0.0f && castVecComponentY < castVec.y && castVecComponentY > -0.001f) || (castVec.y < 0.0f && castVecComponentY > castVec.y && castVecComponentY < 0.001f))
			{
				float castVecComponentX = boxToCast.minX + castVec.x * (castVecComponentY / castVec.y);
				if(castVecComponentX < targetBox.maxX && (castVecComponentX + boxToCast.Width) > targetBox.minX)
				{
					castVec = new Vector2F((castVecComponentX - boxToCast.minX), castVecComponentY);
					result = CollisionWorld.HitType.VERTICAL_HIT;
				}
			}
		}
		return result;
	}
}
