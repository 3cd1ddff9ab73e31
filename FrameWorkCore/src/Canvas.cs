/*
 * Wraps a native rendering bridge (FWBridge.dll) behind a drawing API that takes the framework's
 * own vector, color, bound and texture types. Most methods unpack their arguments and forward them
 * to one P/Invoke entry point. Gradient and rotated rects are built here as two triangles of six
 * vertices and pushed one vertex at a time. Textures and fonts are loaded through the same bridge
 * and identified afterwards by integer handles. The shared instance is exposed through Get, but
 * this class only declares it; a subclass is expected to assign it and to supply image decoding by
 * overriding GetImagePixels.
 */
using System.Runtime.InteropServices;

public class Canvas {
	/// <summary>
	/// Stays null until a derived class assigns it, so Get returns null before then.
	/// </summary>
	protected static Canvas sInstance;

	/// <summary>
	/// Set once in the constructor; null when the native font load returned -1, in which case
	/// DrawSystemText draws nothing.
	/// </summary>
	private readonly CharMap mSystemTextCharMap;

	/// <summary>
	/// Every entry point below is a stdcall export of FWBridge.dll, and string arguments are
	/// marshalled as UTF-16.
	/// </summary>
	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DInit();

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DSetupRenderTarget(float rtWidth, float rtHeight);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DSetupFWCanvasProjection(float fwCanvasOriginX, float fwCanvasOriginY,
	                                                     float fwCanvasW, float fwCanvasH,
	                                                     float rtWndX, float rtWndY,
	                                                     float rtWndW, float rtWndH);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DClear(byte clearR, byte clearG, byte clearB);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DFlush();

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRender3DScene();

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DPresent();

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DSetVSync(bool flag);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DSetCanvasScissoring(bool flag);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRenderLine(float x1, float y1, float x2, float y2, byte r, byte g, byte b, float alpha);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRenderRect(float x, float y, float w, float h, byte r, byte g, byte b, float alpha);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRenderFilledRect(float x, float y, float w, float h, byte r, byte g, byte b, float alpha);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRenderTexturedRect(float x, float y, float w, float h, float alpha, int textureHandle, bool flipH, bool flipV);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DAddColoredTriangleVertex(float x, float y, float r, float g, float b, float alpha);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DAddTexturedTriangleVertex(float x, float y, float u, float v, float alpha, int textureHandle);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DRenderText(float x, float y, byte r, byte g, byte b, float alpha, float size, int fontHandle, string text);

	/// <summary>
	/// The caller passes a two-element array, which the native side fills as width then height (see
	/// MeasureString).
	/// </summary>
	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DMeasureString(int fontHandle, string text, float[] wh);

	/// <summary>
	/// pData is the address of pinned pixel memory passed as a 64-bit integer, and the return value
	/// is the texture handle.
	/// </summary>
	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int D3DCreateTexture(int w, int h, long pData);

	[DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int D3DLoadFont(string fontPath);

	/// <summary>
	/// Returns the instance a derived class stored in sInstance, or null if none has been stored.
	/// </summary>
	public static Canvas Get { get { return sInstance; } }
	/// <summary>
	/// Only a cached copy of the last value passed to SetRenderTargetSize; it stays zero until that
	/// call.
	/// </summary>
	public Vector2F RenderTargetSize { get; private set; } = Vector2F.Zero;

	/// <summary>
	/// Native init must run before the font load on the next line, because both go through the
	/// bridge.
	/// </summary>
	protected Canvas() {
		D3DInit();
		mSystemTextCharMap = PrepareCharMap("MontserratAlternates-16.sf");
	}

	public void SetRenderTargetSize(Vector2F size) {
		// The managed copy is updated before the native call, so RenderTargetSize reflects the
		// request even if the native side rejects it.
		RenderTargetSize = size;
		D3DSetupRenderTarget(size.x, size.y);
	}

	public void SetCanvasProjection(Vector2F canvasOrigin, Vector2F canvasSize, Vector2F rtWndOrigin, Vector2F rtWndSize) {
		D3DSetupFWCanvasProjection(canvasOrigin.x, canvasOrigin.y, canvasSize.x, canvasSize.y,
				rtWndOrigin.x, rtWndOrigin.y, rtWndSize.x, rtWndSize.y);
	}

	public void Clear(RGBColor c) {
		D3DClear(c.r, c.g, c.b);
	}

	public void Flush() {
		D3DFlush();
	}

	//3D pass
	public void Render3DScene() {
		D3DRender3DScene();
	}

	//2D pass
	public void Present() {
		D3DPresent();
	}

	public void SetVSync(bool flag) {
		D3DSetVSync(flag);
	}

	public void SetCanvasScissoring(bool flag) {
		D3DSetCanvasScissoring(flag);
	}

	public void DrawLine(Vector2F p1, Vector2F p2, RGBColor c, float alpha) {
		// Both endpoints are shifted by half a unit on each axis; a line from (0,0) to (10,0) is
		// sent as (0.5,0.5) to (10.5,0.5).
		D3DRenderLine(p1.x + 0.5f, p1.y + 0.5f, p2.x + 0.5f, p2.y + 0.5f, c.r, c.g, c.b, alpha);
	}

	public void DrawLine(Vector2F p1, Vector2F p2, RGBColor c) {
		DrawLine(p1, p2, c, 1);
	}

	public void DrawRect(Vector2F p, Vector2F s, RGBColor c, float alpha) {
		// The rect is inset by 0.01 on every side; p=(10,10), s=(20,20) is sent as x=10.01,
		// y=10.01, w=19.98, h=19.98.
		D3DRenderRect(p.x + .01f, p.y + .01f, s.x - .02f, s.y - .02f, c.r, c.g, c.b, alpha);
	}

	public void DrawRect(Bound b, RGBColor c) {
		DrawRect(b.UpLeft, b.Size, c, 1f);
	}

	public void DrawFilledRect(Vector2F p, Vector2F s, RGBColor c, float alpha) {
		D3DRenderFilledRect(p.x, p.y, s.x, s.y, c.r, c.g, c.b, alpha);
	}

	public void DrawFilledRect(Bound b, RGBColor c, float alpha) {
		DrawFilledRect(b.UpLeft, b.Size, c, alpha);
	}

	public void DrawGradientRect(Vector2F p, Vector2F s, RGBColor c1, float alpha1, RGBColor c2, float alpha2, GradientMode m) {
		Vector4F up_left;
		Vector4F up_right;
		Vector4F down_left;
		Vector4F down_right;
		// Byte channels are scaled to 0..1 while alpha passes through unchanged, so c1=(255,128,0)
		// becomes (1, ~0.502, 0).
		Vector4F color1 = new Vector4F(c1.r / 255f, c1.g / 255f, c1.b / 255f, alpha1);
		Vector4F color2 = new Vector4F(c2.r / 255f, c2.g / 255f, c2.b / 255f, alpha2);

		// HORIZONTAL puts color1 on the left edge and color2 on the right; VERTICAL puts color1 on
		// the top edge and color2 on the bottom.
		if (m == GradientMode.HORIZONTAL) {
			up_left = down_left = color1;
			up_right = down_right = color2;
		} else if (m == GradientMode.VERTICAL) {
			up_left = up_right = color1;
			down_left = down_right = color2;
		} else {
			// The diagonal modes set the two off-diagonal corners to blends of color1 and color2,
			// weighted by width and height over MathUtils.Diagonal of the size.
			float diagonal = MathUtils.Diagonal(s.x, s.y);
			Vector4F mix_horizontal = Vector4F.Lerp(color1, color2, s.x / diagonal);
			Vector4F mix_vertical = Vector4F.Lerp(color1, color2, s.y / diagonal);
			// DIAGONAL_1 runs from color1 at the top-left to color2 at the bottom-right; any other
			// mode runs from color1 at the bottom-left to color2 at the top-right.
			if (m == GradientMode.DIAGONAL_1) {
				up_left = color1;
				up_right = mix_horizontal;
				down_left = mix_vertical;
				down_right = color2;
			} else {
				up_left = mix_vertical;
				up_right = color2;
				down_left = color1;
				down_right = mix_horizontal;
			}
		}

		// First triangle: top-left, top-right, bottom-right.
		D3DAddColoredTriangleVertex(p.x, p.y, up_left.x, up_left.y, up_left.z, up_left.w);
		D3DAddColoredTriangleVertex(p.x + s.x, p.y, up_right.x, up_right.y, up_right.z, up_right.w);
		D3DAddColoredTriangleVertex(p.x + s.x, p.y + s.y, down_right.x, down_right.y, down_right.z, down_right.w);

		// Second triangle: bottom-right, bottom-left, top-left. The two share the top-left to
		// bottom-right diagonal and together cover the rect.
		D3DAddColoredTriangleVertex(p.x + s.x, p.y + s.y, down_right.x, down_right.y, down_right.z, down_right.w);
		D3DAddColoredTriangleVertex(p.x, p.y + s.y, down_left.x, down_left.y, down_left.z, down_left.w);
		D3DAddColoredTriangleVertex(p.x, p.y, up_left.x, up_left.y, up_left.z, up_left.w);
	}

	public void DrawGradientRect(Bound b, RGBColor c1, RGBColor c2, GradientMode m) {
		DrawGradientRect(b.UpLeft, b.Size, c1, 1f, c2, 1f, m);
	}

	public void DrawTexturedRect(Vector2F p, Vector2F s, Texture t, float alpha, bool flipH, bool flipV) {
		// A null texture or a negative handle skips the draw silently.
		int texture = (t == null) ?-1 : t.D3DHandle;
		if(texture >= 0)
			D3DRenderTexturedRect(p.x, p.y, s.x, s.y, alpha, texture, flipH, flipV);
	}

	public void DrawRotatedFilledRect(Vector2F p, Vector2F s, RGBColor c, float alpha, float angle, Pivot pivot) {
		float r = c.r / 255f;
		float g = c.g / 255f;
		float b = c.b / 255f;
		Vector2F ul, ur, dl, dr;
		// The fill color is normalized to 0..1 once, and the four corners are rotated about the
		// pivot before the same two-triangle layout is emitted.
		RotateRect(p, s, angle, pivot, out ul, out ur, out dl, out dr);

		D3DAddColoredTriangleVertex(ul.x, ul.y, r, g, b, alpha);
		D3DAddColoredTriangleVertex(ur.x, ur.y, r, g, b, alpha);
		D3DAddColoredTriangleVertex(dr.x, dr.y, r, g, b, alpha);

		D3DAddColoredTriangleVertex(dr.x, dr.y, r, g, b, alpha);
		D3DAddColoredTriangleVertex(dl.x, dl.y, r, g, b, alpha);
		D3DAddColoredTriangleVertex(ul.x, ul.y, r, g, b, alpha);
	}

	public void DrawRotatedTexturedRect(Vector2F p, Vector2F s, Texture t, float alpha, float angle, Pivot pivot) {
		int texture = t == null ? -1 : t.D3DHandle;
		if(texture >= 0) {
			Vector2F ul, ur, dl, dr;
			RotateRect(p, s, angle, pivot, out ul, out ur, out dl, out dr);

			// UVs map the texture's (0,0) corner to the unrotated top-left and (1,1) to the
			// bottom-right, so the image turns with the rect.
			D3DAddTexturedTriangleVertex(ul.x, ul.y, 0f, 0f, alpha, texture);
			D3DAddTexturedTriangleVertex(ur.x, ur.y, 1f, 0f, alpha, texture);
			D3DAddTexturedTriangleVertex(dr.x, dr.y, 1f, 1f, alpha, texture);

			D3DAddTexturedTriangleVertex(dr.x, dr.y, 1f, 1f, alpha, texture);
			D3DAddTexturedTriangleVertex(dl.x, dl.y, 0f, 1f, alpha, texture);
			D3DAddTexturedTriangleVertex(ul.x, ul.y, 0f, 0f, alpha, texture);
		}
	}

	public void DrawSystemText(Vector2F pos, RGBColor color, float size, string text) {
		// The alpha is fixed at 1.
		if(mSystemTextCharMap != null)
			DrawSizedText(pos, color, 1f, mSystemTextCharMap, size, text);
	}

	public void DrawSystemText(float x, float y, RGBColor color, float size, string text) {
		DrawSystemText(new Vector2F(x,y), color, size, text);
	}

	public void DrawSizedText(Vector2F pos, RGBColor color, float alpha, CharMap charMap, float size, string text) {
		// A null charMap draws nothing; the font is selected by the handle stored in the CharMap.
		if(charMap != null)
			D3DRenderText(pos.x, pos.y, color.r, color.g, color.b, alpha, size, charMap.DXTKHandle, text);
	}

	public Vector2F MeasureString(CharMap charMap, string text, float size) {
		if(charMap == null)
			return Vector2F.Zero;

		// The native call writes width into wh[0] and height into wh[1].
		float[] wh = new float[2];
		D3DMeasureString(charMap.DXTKHandle, text, wh);
		Vector2F s = new Vector2F(wh[0], wh[1]);

		// The measured aspect ratio is kept and the height is scaled to size; measured 80x20 at
		// size 10 gives 40x10.
		s.x = size * (s.x / s.y);
		s.y = size;

		return s;
	}

	public Texture LoadTexture(string path) {
		// A null or empty path returns null without touching the native side.
		if(path == null || path.Length == 0)
			return null;

		int w, h;
		// The base implementation returns null, so LoadTexture yields null unless a subclass
		// decodes images.
		byte[] pixels = GetImagePixels(path, out w, out h);
		if(pixels == null) {
			return null;
		}

		//Pin the pixels
		GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
		int texture = D3DCreateTexture(w, h, handle.AddrOfPinnedObject().ToInt64());
		// The pin lasts only for the D3DCreateTexture call and is released immediately after it.
		handle.Free();
		return new Texture(texture, w, h);
	}

	public CharMap PrepareCharMap(string fontPath) {
		// Plain concatenation, so PathPrefix must already end with whatever separator the path
		// needs.
		string _path = FileIO.Get.PathPrefix + fontPath;
		int font = D3DLoadFont(_path);
		// Only -1 counts as a failed load; any other handle is wrapped.
		if(font != -1)
			return new CharMap(font);
		return null;
	}

	/// <summary>
	/// Hook for platform image decoding; it must set width and height and return the pixel bytes,
	/// or return null to make LoadTexture fail.
	/// </summary>
	public virtual byte[] GetImagePixels(string path, out int width, out int height) {
		width = height = 0;
		return null;
	}

	private void RotateRect(Vector2F p, Vector2F s, float angle, Pivot pivot, out Vector2F ul, out Vector2F ur, out Vector2F dl, out Vector2F dr) {
		Vector2F rp = _PivotPoint(p, s, pivot);
		// Composes translation by the pivot, rotation by angle, and translation back, then applies
		// it to the four unrotated corners.
		Matrix2D m = Matrix2D.Translation(rp.x, rp.y) * Matrix2D.Rotation(angle) * Matrix2D.Translation(-rp.x, -rp.y);
		ul = m.ApplyToPoint(new Vector2F(p.x, p.y));
		ur = m.ApplyToPoint(new Vector2F(p.x + s.x, p.y));
		dl = m.ApplyToPoint(new Vector2F(p.x, p.y + s.y));
		dr = m.ApplyToPoint(new Vector2F(p.x + s.x, p.y + s.y));
	}

	/// <summary>
	/// Maps each pivot to fixed fractions (0, 0.5 or 1) of the size added to p; p=(10,20),
	/// s=(40,10) with DOWN_CENTER gives (30,30).
	/// </summary>
	private Vector2F _PivotPoint(Vector2F p, Vector2F s, Pivot pivot) {
		switch(pivot) {
			case Pivot.UP_LEFT:
				return new Vector2F(p.x + 0.0f * s.x, p.y + 0.0f * s.y);
			case Pivot.UP_CENTER:
				return new Vector2F(p.x + 0.5f * s.x, p.y + 0.0f * s.y);
			case Pivot.UP_RIGHT:
				return new Vector2F(p.x + 1.0f * s.x, p.y + 0.0f * s.y);

			case Pivot.CENTER_LEFT:
				return new Vector2F(p.x + 0.0f * s.x, p.y + 0.5f * s.y);
			case Pivot.CENTER:
				return new Vector2F(p.x + 0.5f * s.x, p.y + 0.5f * s.y);
			case Pivot.CENTER_RIGHT:
				return new Vector2F(p.x + 1.0f * s.x, p.y + 0.5f * s.y);

			case Pivot.DOWN_LEFT:
				return new Vector2F(p.x + 0.0f * s.x, p.y + 1.0f * s.y);
			case Pivot.DOWN_CENTER:
				return new Vector2F(p.x + 0.5f * s.x, p.y + 1.0f * s.y);
			case Pivot.DOWN_RIGHT:
				return new Vector2F(p.x + 1.0f * s.x, p.y + 1.0f * s.y);
		}
		// A pivot value outside the nine listed cases falls through to a default-constructed
		// vector rather than a point on the rect.
		return new Vector2F();
	}
}
