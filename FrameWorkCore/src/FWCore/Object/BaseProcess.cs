/*
 * Processes own an ordered list of elements that they drive each frame, save to and load from a
 * per-variant state file, and can swap for another variant. Elements are kept in descending
 * Priority: Loop runs pending timeouts and then elements from the front, while Render draws from
 * the back, so the highest priority is drawn last. Variant switching removes the elements and the
 * process from Core, then builds a replacement clone that keeps the same Id.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// A pending ScheduleTimeOut callback with its remaining time in seconds.
/// </summary>
internal class ProcessTimeOutEvent
{
	internal float time;
	internal Action cbk;

	internal ProcessTimeOutEvent(float _time, Action _callback)
	{
		this.time = _time;
		this.cbk = _callback;
	}
}

public class BaseProcess : BaseObject
{
	protected internal List<BaseElement> mElements = new List<BaseElement>();
	private int mPriority;
	private List<ProcessTimeOutEvent> mTimeOutEvents = new List<ProcessTimeOutEvent>();

	public string Variant { get; internal set; } = string.Empty;
	public bool DoRender { get; set; } = true;
	public bool Paused { get; set; }
	public bool EatsInput { get; set; }

	/// <summary>
	/// Each change re-sorts all processes in Core.
	/// </summary>
	public int Priority { get => mPriority; set { mPriority = value; Core.Get.SortProcesses(); } }
	/// <summary>
	/// Editor action trigger: assigning true reloads element state, and reads are always false.
	/// </summary>
	public bool _Reload { get => false; set { if(value) Reload(); } }
	public BaseElement[] Elements => mElements.ToArray();
	/// <summary>
	/// Id 7, Name Menu, Variant B and type MenuProcess give "7: Menu [B] (MenuProcess)"; without a
	/// variant the bracket is omitted.
	/// </summary>
	public string Description => (Id + ": " + Name + (Variant.Length>0?" ["+Variant+"]":"") + " (" + GetType().Name + ")");
	public string BaseStateFileName => "Elements{" + Name + "-" + Id + "}";
	/// <summary>
	/// The same example gives Elements{Menu-7}B.state, and the empty default variant gives
	/// Elements{Menu-7}.state.
	/// </summary>
	public string StateFileName => BaseStateFileName + Variant + ".state";

	public BaseProcess()
	{
		this.Size = new Vector2F(30, 30);
		Core.Get.AddProcess(this);
	}
	protected internal virtual void Init() { }
	protected internal virtual void RunTimeInit()
	{
		foreach(BaseElement element in mElements.ToArray())
			element.RunTimeInit();
	}
	protected internal virtual void Loop()
	{
		TimeOutEventsLoop();
		// Iterates a copy, so elements may add or remove elements during the pass.
		foreach(BaseElement element in mElements.ToArray())
			element.Loop();
		if(EatsInput)
		{
			Input.Get.KeyboardProcessed = true;
			Input.Get.MouseOrTouchProcessed = true;
		}
	}
	protected internal virtual void Render()
	{
		for(int i = mElements.Count-1; i >= 0; i--)
			mElements[i].Render();
	}

	public virtual void StateEnter(string stateName) { }
	public virtual void StateLoop(string stateName) { }
	public virtual void StateLeave(string stateName) { }
	

	/// <summary>
	/// Only unowned elements are accepted; Process is set before placement and before the
	/// WasAddedToProcess hook.
	/// </summary>
	public void AddElement(BaseElement e)
	{
		if(e.Process == null)
		{
			e.Process = this;
			PlaceElementAccordingToPriority(e);
			e.WasAddedToProcess();
			if(e.IsRuntime)
				Logger.Get.ObjectVerbose("Added run-time element to process", e.Id, e.Name);
		}
		else
			Logger.Get.ObjectError("Attempt to add element which has already process assigned to another process", e.Id, e.Name);
	}
	public void RemoveElement(BaseElement e)
	{
		if(e.Process != this || mElements.Contains(e) == false)
			Logger.Get.ObjectError("Attempting to remove object from process to which object doesn't belongs to", e.Id, e.Name);

		// The hook runs while the element is still attached; RemovedCallback comes last and nulls
		// the Refs to the element.
		e.WillBeRemovedFromProcess();
		mElements.Remove(e);
		e.Process = null;
		e.RemovedCallback();
	}
	public void MigrateElement(BaseElement e, BaseProcess dest)
	{
		// No-op unless the element belongs here and dest is another process.
		if(e.Process == this && dest != this)
		{
			RemoveElement(e);
			dest.AddElement(e);
		}
	}
	public BaseElement GetElement(int elementId) { return mElements.Find(element => element.Id == elementId); }
	public BaseElement GetElement(string elementName) { return mElements.Find(element => element.Name.Equals(elementName)); }
	public T GetElement<T>() where T : BaseElement { return mElements.Find(element => element is T) as T; }
	public List<T> GetElements<T>() where T : BaseElement
	{
		List<T> retVal = new List<T>();
		mElements.ForEach(elem => { if(elem is T) retVal.Add(elem as T); });
		return retVal;
	}
	public T GetElement<T>(int elementId) where T : BaseElement { return mElements.Find(element => element.Id == elementId && element is T) as T; }
	public T GetElement<T>(string elementName) where T : BaseElement { return mElements.Find(element => element is T && element.Name.Equals(elementName)) as T; }

	internal void Serialize()
	{
		string fileName = StateFileName;
		IReflection[] elements = mElements.ToArray();
		Serialization.SerializeAll(fileName, elements);
	}
	internal void Deserialize()
	{
		Serialization.DeserializeAll(StateFileName, out IReflection[] serializedElements);
		foreach(IReflection element in serializedElements)
			if(element is BaseElement)
				AddElement(element as BaseElement);
	}
	public void RenameProcessVariant(string newName)
	{
		Variant = newName;
	}
	public BaseProcess SwitchProcessVariant(string variant, bool runtime)
	{
		foreach(BaseElement e in this.Elements)
			RemoveElement(e);
		Core.Get.RemoveProcess(this);

		// While unlocked, the clone and the deserialized elements start at id -1 and accept the
		// ids copied onto them, so the process keeps this.Id.
		BaseObject.IdLock = false;
		BaseProcess destination = BaseObject.Clone(this) as BaseProcess;
		destination.Variant = variant;
		destination.Id = this.Id;
		Serialization.ClearReferenceStore();
		destination.Deserialize();
		Serialization.ResolveReferences();
		BaseObject.IdLock = true;

		// Init always runs; RunTimeInit runs only when runtime is true.
		destination.Init();
		if(runtime) destination.RunTimeInit();

		return destination;
	}
	public BaseProcess CloneProcessVariant(string newVariant)
	{
		Dictionary<int, int> idTable = new Dictionary<int, int>();
		BaseProcess destProcess = BaseObject.Clone(this) as BaseProcess;
		destProcess.Variant = newVariant;
		
		// IdLock is on here, so each cloned element gets a fresh id and idTable maps old ids to
		// new ones.
		foreach(BaseElement e in this.Elements)
		{
			BaseElement destElement = Reflection.CreateObject(Reflection.GetTypeName(e)) as BaseElement;
			BaseObject.Clone(e, destElement);
			destProcess.AddElement(destElement);
			idTable[e.Id] = destElement.Id;
		}
		// Ref properties pointing at sibling elements are redirected to their clones; Refs to
		// anything outside the process stay unchanged.
		foreach(BaseElement e in destProcess.Elements)
			foreach(string refProp in Reflection.GetProperties(e, typeof(Ref), PropertyFilter.FullFilter))
			{
				Ref refValue = (Ref)Reflection.GetPropertyValue(e, refProp);
				if(idTable.ContainsKey(refValue.id))
					Reflection.SetPropertyValue(e, refProp, new Ref(idTable[refValue.id]));
			}
		
		foreach(BaseElement e in this.Elements)
			RemoveElement(e);
		Core.Get.RemoveProcess(this);
		
		// Unlocks only long enough to give the clone this process's id.
		BaseObject.IdLock = false;
		destProcess.Id = this.Id;
		BaseObject.IdLock = true;
		Core.Get.SortProcesses();
		destProcess.Init();
		return destProcess;
	}
	public void Reload()
	{
		Serialization.DeserializeAll(StateFileName, ReloadCallback);
	}
	public void ScheduleTimeOut(float time, Action callback)
	{
		mTimeOutEvents.Add(new ProcessTimeOutEvent(time, callback));
	}

	/// <summary>
	/// Keeps descending Priority: e goes before the first element with a strictly lower priority,
	/// so among equal priorities it lands after the existing ones. Priorities 5, 3, 3 plus a new 3
	/// give 5, 3, 3, 3 with the new one last.
	/// </summary>
	internal void PlaceElementAccordingToPriority(BaseElement e)
	{
		if(mElements.Contains(e))
			mElements.Remove(e);
		bool placed = false;
		for(int i = 0; i < mElements.Count; i++)
		{
			if((mElements[i].Priority) < (e.Priority))
			{
				mElements.Insert(i, e);
				placed = true;
				break;
			}
		}
		if(!placed)
			mElements.Add(e);
	}
	/// <summary>
	/// Maps a saved type and id pair to the existing element with that id and exact type name, so
	/// Reload writes into live elements; otherwise it returns null.
	/// </summary>
	private IReflection ReloadCallback(string type, string id)
	{
		if(type == null || !int.TryParse(id, out int idInt))
			return null;
		BaseElement e = GetElement(idInt);
		if(e == null || !type.Equals(Reflection.GetTypeName(e)))
			return null;
		return e;
	}
	private void TimeOutEventsLoop()
	{
		// Each frame subtracts the frame time, then fires and drops expired entries: 0.5 with
		// 0.2-second frames fires on the third frame.
		mTimeOutEvents.RemoveAll(e => { e.time -= SystemTime.Delta; if(e.time > 0) return false; e.cbk(); return true; });
	}
}
