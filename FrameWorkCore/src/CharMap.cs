/*
 * Holds a native font handle and frees it through the bridge library on finalization unless it is
 * -1.
 */
using System.Runtime.InteropServices;

public class CharMap
{
	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
	public static extern void D3DDestroyFont( int handle );

	internal int DXTKHandle { get; } = -1;

	internal CharMap( int dxTKHandle )
	{
		DXTKHandle = dxTKHandle;
	}

	~CharMap()
	{
		if (DXTKHandle != -1)
			D3DDestroyFont( DXTKHandle );
	}
}
