/*
 * Holds a native texture handle and its pixel size, and frees the handle through the bridge
 * library on finalization unless it is -1.
 */
using System.Runtime.InteropServices;

public class Texture
{
	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
	public static extern void D3DDestroyTexture( int handle );

	internal int D3DHandle { get; } = -1;

	public Vector2I Size { get; } = Vector2I.Zero;

	/// <summary>
	/// Float division, so a zero height gives infinity or NaN rather than an exception.
	/// </summary>
	public float AspectRatio { get { return (float)Size.x / (float)Size.y; } }

	internal Texture( int d3dHandle, int w, int h )
	{
		D3DHandle = d3dHandle;
		Size = new Vector2I( w, h );
	}

	~Texture()
	{
		if (D3DHandle != -1)
			D3DDestroyTexture( D3DHandle );
	}
}
