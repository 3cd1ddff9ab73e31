/*
 * Resources register with Core, and their File setter loads the file and stores success in Ok;
 * each subclass loads one asset kind through its subsystem and reports success when the result is
 * non-null.
 */
using System;


public class BaseResource : BaseObject
{
	public bool Ok { get; private set; }
	private string mFile = string.Empty;
	public string File { get => mFile; set { mFile = value; Ok = Load(); } }

	protected BaseResource()
	{
		// Default size is 24 by 24, set before registering with Core.
		this.Size = new Vector2F(24, 24);
		Core.Get.AddResource(this);
	}
	/// <summary>
	/// The base loads nothing, so a plain BaseResource always reports Ok as false.
	/// </summary>
	protected virtual bool Load() { return false; }
}

public class TextureResource : BaseResource
{
	public Texture Texture { get; private set; }
	protected override bool Load()
	{
		Texture = Canvas.Get.LoadTexture(File);
		return Texture != null;
	}
}

public class ScriptResource : BaseResource
{
	protected override bool Load()
	{
		return Script.Get.Load(File);
	}
}

public class FontResource : BaseResource
{
	public CharMap CharMap { get; private set; }
	protected override bool Load()
	{
		CharMap = Canvas.Get.PrepareCharMap(File);
		return CharMap != null;
	}
}

public class SoundResource : BaseResource
{
	public Sound Sound { get; private set; }
	protected override bool Load()
	{
		Sound = SoundSystem.Get.LoadSound(File);
		return Sound != null;
	}
}

public class JsonResource : BaseResource
{
	public JsonRead JSON { get; private set; }
	protected override bool Load()
	{
		JSON = JsonRead.GetJsonRead(File);
		return JSON != null;
	}
}
