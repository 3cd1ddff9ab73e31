/*
 * Base for all editor and run-time objects: assigns integer ids, validates names, caches a Bound
 * from position, size and pivot, and tracks which objects reference it. Editor ids come from a
 * counter persisted in Id.state, and run-time ids come from a second counter starting at 1000000.
 * ElementRef and ResourceRef keep holder lists, which RemovedCallback uses to null the Refs to a
 * removed object.
 */
using System;
using System.Collections.Generic;


public class BaseObject : IReflection, ISnappable
{
	/// <summary>
	/// While true, the Id setter ignores assigned values; while false, new editor-time objects
	/// start at -1 until an Id is assigned.
	/// </summary>
	public static bool IdLock { private get; set; } = true;
	private const int kFirstRuntimeId = 1000000;
	private static int sNextId = 0;
	private static int sRuntimeId = kFirstRuntimeId;

	private int mId = -1;
	private string mName = string.Empty;
	public Bound Bound { get; private set; } = Bound.Zero;
	private Vector2F mPosition = Vector2F.Zero;
	private Vector2F mSize = Vector2F.Zero;
	private Pivot mPivot;
	private List<BaseObject> mReferencingObjects = new List<BaseObject>();
	/// <summary>
	/// Even when locked, sNextId is lifted past the resulting id: setting 42 with sNextId at 10
	/// leaves it at 43.
	/// </summary>
	public int Id { get => mId; set { mId = IdLock ? mId : value; sNextId = mId >= sNextId ? mId + 1 : sNextId; } }
	public string Name {
		get => mName;
		set { if(CheckName(value)) mName = value; else Logger.Get.ObjectError("Attempt to set invalid name (" + value + ") to object", this.Id, this.Name); }
	}
	public Vector2F Position { get => mPosition; set { mPosition = value; UpdateBound(); } }
	public float PosX { get => mPosition.x; set { mPosition.x = value; UpdateBound(); } }
	public float PosY { get => mPosition.y; set { mPosition.y = value; UpdateBound(); } }
	/// <summary>
	/// Components below 2 are rejected and the old value is kept; Bound is recomputed anyway.
	/// </summary>
	public Vector2F Size { get => mSize; set { mSize = (value.x >= 2.0f && value.y >= 2.0f) ? value : mSize; UpdateBound(); } }
	public float SizeX { get => mSize.x; set { mSize.x = value >= 2.0f ? value : mSize.x; UpdateBound(); } }
	public float SizeY { get => mSize.y; set { mSize.y = value >= 2.0f ? value : mSize.y; UpdateBound(); } }
	public Pivot Pivot { get => mPivot; set { mPivot = value; UpdateBound(); } }
	public int ReferenceCount => mReferencingObjects.Count;
	public BaseObject[] ReferencingObjects => mReferencingObjects.ToArray();

	public List<BaseObject> GetReferencingObjects() { return new List<BaseObject>(mReferencingObjects); }
	public List<T> GetReferencingObjects<T>() where T:BaseObject { 
		List<T> retVal = new List<T>();
		mReferencingObjects.ForEach(o=> { if(o is T) retVal.Add(o as T); });
		return retVal;
	}
	public T GetReferencingObject<T>() where T:BaseObject { return mReferencingObjects.Find(obj => obj is T) as T; }
	internal bool IsRuntime { get => Id >= kFirstRuntimeId; }

	protected virtual bool HideSizeAndPivot { get { return true; } }
	protected virtual bool HidePriority { get { return false; } }
	/// <summary>
	/// Copies every property that Reflection returns under ReadOnlyFilter; the overload below first
	/// creates a new object of the source's type.
	/// </summary>
	public static void Clone(BaseObject source, BaseObject destination)
	{
		foreach(PropVal propVal in Reflection.GetPropVals(source, null, PropertyFilter.ReadOnlyFilter))
			Reflection.SetPropertyValue(destination, propVal.prop, propVal.val);
	}
	public static BaseObject Clone(BaseObject source)
	{
		BaseObject destination = Reflection.CreateObject(Reflection.GetTypeName(source)) as BaseObject;
		Clone(source, destination);
		return destination;
	}
	internal static void SaveMaxId()
	{
		FileIO.Get.WriteTextFile("Id.state", false, false, sNextId + "");
	}
	internal static void LoadMaxId()
	{
		// A non-numeric file leaves sNextId at 0, since TryParse writes 0 on failure.
		int.TryParse(FileIO.Get.ReadTextFile("Id.state", false), out sNextId);
	}
	protected BaseObject()
	{
		// Run-time objects use the run-time counter whatever IdLock says.
		mId = Core.Get.IsRuntime ? sRuntimeId++ : IdLock ? sNextId++ : -1;
		mName = GetType().Name;
		Position = 0.5f*Core.CanvasSize;
		Size = new Vector2F(18, 18);
	}
	~BaseObject()
	{
		if(IsRuntime)
			Logger.Get.ObjectVerbose("Run-time object removed from memory", Id, Name);
	}

	protected virtual void BoundUpdated() { }

	/// <summary>
	/// Order matters: when sizes are hidden, Size gets FullFilter before the EditorFilter rule can
	/// match it.
	/// </summary>
	public PropertyFilter GetPropertyFilter(string property)
	{
		if(HideSizeAndPivot && ("Size".Equals(property) || "SizeX".Equals(property) || "SizeY".Equals(property) || "Pivot".Equals(property)))
			return PropertyFilter.FullFilter;
		if(HidePriority && "Priority".Equals(property))
			return PropertyFilter.FullFilter;
		if("Position".Equals(property) || "Size".Equals(property) || property.StartsWith("_"))
			return PropertyFilter.EditorFilter;
		if("Id".Equals(property))
			return PropertyFilter.ReadOnlyFilter;
		return PropertyFilter.NoFilter;
	}
	internal void RemovedCallback()
	{
		Reflection.SetVals(this, typeof(Ref), new Ref(null));
		// Copied first because reassigning Ref properties can edit mReferencingObjects during the
		// loop.
		BaseObject[] referencingObjects = mReferencingObjects.ToArray();
		foreach(BaseObject refObj in referencingObjects)
			Reflection.ReplaceVals(refObj, typeof(Ref), new Ref(this), new Ref(null));
	}
	protected void ElementRef<T>(ref T refObj, Ref refId) where T : BaseElement
	{
		if(refObj != null)
			refObj.mReferencingObjects.Remove(this);
		// A negative id clears the reference; the holder then registers in the new target's list.
		refObj = refId.id < 0 ? null : Core.Get.GetElement<T>(refId.id);
		if(refObj != null)
			refObj.mReferencingObjects.Add(this);
	}
	protected void ResourceRef<T>(ref T refObj, Ref refId) where T : BaseResource
	{
		if(refObj != null)
			refObj.mReferencingObjects.Remove(this);
		refObj = refId.id < 0 ? null : Core.Get.GetResource<T>(refId.id);
		if(refObj != null)
			refObj.mReferencingObjects.Add(this);
	}

	/// <summary>
	/// Empty names pass; otherwise the first character is a letter and the rest are letters, digits
	/// or underscores, so "Box_2" passes and "2Box" fails.
	/// </summary>
	private bool CheckName(string name)
	{
		if(name.Length > 0 && !StringUtils.IsAlphabetic(name[0]))
			return false;
		foreach(char c in name)
			if(!StringUtils.IsAlphaNumeric(c) && c != '_')
				return false;
		return true;
	}
	private void UpdateBound()
	{
		this.Bound = Bound.FromPositionSizeAndPivot(mPosition, mSize, mPivot);
		BoundUpdated();
	}
}
