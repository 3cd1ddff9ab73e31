/*
 * FWBridge.c - plain stand-in for FWBridge.dll, the native Windows DirectX bridge (renderer, fonts,
 * textures, RT 3D scene, XAudio, raw input, window set-up) that the engine calls through DllImport.
 * The real library is not rebuilt. This one exports the same entry points, as Mono marshals them
 * (strings as UTF-16, bool as a 4-byte int, pointers as 64-bit), so the program's own code runs:
 * draw and frame calls do nothing, create and load calls return new handles, font and sound loads
 * fail (-1) when no file is at the path, and strings measure by their length.
 * Built by the README's build command into FWBridge.dll beside the program and the tests.
 */
#include <stdint.h>
#include <unistd.h>

typedef uint16_t wchar16;

static int sNextHandle = 1;

static int NewHandle(void) { return sNextHandle++; }

static int Utf16Length(const wchar16* s) {
	int n = 0;
	while (s && s[n]) n++;
	return n;
}

/* A path as the engine gives it (UTF-16, Windows separators allowed) is looked up on disk. */
static int FileExists(const wchar16* path) {
	char buf[4096];
	int i, n = Utf16Length(path);
	if (n == 0 || n >= (int)sizeof(buf)) return 0;
	for (i = 0; i < n; i++) buf[i] = (path[i] == '\\') ? '/' : (path[i] < 128 ? (char)path[i] : '?');
	buf[n] = 0;
	return access(buf, R_OK) == 0;
}

/* Window, input */
void FWBridgePCInit(void* hwnd) { (void)hwnd; }
int RawInputInit(void) { return 1; }
void RawInputProcess(void* rawInputHandle, int32_t* mouseMove) { (void)rawInputHandle; mouseMove[0] = mouseMove[1] = 0; }

/* 2D renderer */
void D3DInit(void) {}
void D3DSetupRenderTarget(float w, float h) { (void)w; (void)h; }
void D3DSetupFWCanvasProjection(float ox, float oy, float w, float h, float wx, float wy, float ww, float wh) {}
void D3DClear(uint8_t r, uint8_t g, uint8_t b) {}
void D3DFlush(void) {}
void D3DRender3DScene(void) {}
void D3DPresent(void) {}
void D3DSetVSync(int32_t flag) {}
void D3DSetCanvasScissoring(int32_t flag) {}
void D3DRenderLine(float x1, float y1, float x2, float y2, uint8_t r, uint8_t g, uint8_t b, float a) {}
void D3DRenderRect(float x, float y, float w, float h, uint8_t r, uint8_t g, uint8_t b, float a) {}
void D3DRenderFilledRect(float x, float y, float w, float h, uint8_t r, uint8_t g, uint8_t b, float a) {}
void D3DRenderTexturedRect(float x, float y, float w, float h, float a, int32_t tex, int32_t flipH, int32_t flipV) {}
void D3DAddColoredTriangleVertex(float x, float y, float r, float g, float b, float a) {}
void D3DAddTexturedTriangleVertex(float x, float y, float u, float v, float a, int32_t tex) {}
void D3DRenderText(float x, float y, uint8_t r, uint8_t g, uint8_t b, float a, float size, int32_t font, const wchar16* text) {}

/* Every character is 10 units wide and the line 20 high, at the font's native size. */
void D3DMeasureString(int32_t font, const wchar16* text, float* wh) {
	wh[0] = 10.0f * Utf16Length(text);
	wh[1] = 20.0f;
}

int32_t D3DCreateTexture(int32_t w, int32_t h, int64_t pData) { return NewHandle(); }
void D3DDestroyTexture(int32_t handle) {}
int32_t D3DLoadFont(const wchar16* path) { return FileExists(path) ? NewHandle() : -1; }
void D3DDestroyFont(int32_t handle) {}

/* 3D prototype */
void D3DSet3DCamera(float x, float y, float z, float dx, float dy, float dz, float ux, float uy, float uz) {}
int32_t D3DCreate3DBox(float px, float py, float pz, float sx, float sy, float sz) { return NewHandle(); }
void D3DDestroy3DObject(int32_t handle) {}

/* Audio */
void XAInit(void) {}
void XAFrame(void) {}
int32_t XALoadSound(const wchar16* path) { return FileExists(path) ? NewHandle() : -1; }
void XAPlaySound(int32_t sound, float volume) {}
void XADestroySound(int32_t sound) {}
void XASetPlayingSoundVolume(int32_t sound, float volume) {}
int32_t XAIsSoundPlaying(int32_t sound) { return 0; }

/* RT 3D scene */
int32_t RTCreateScene(int32_t w, int32_t h) { return NewHandle(); }
void RTDestroyScene(int32_t scene) {}
float RTUpdateScene(int32_t scene) { return 0.0f; }
void RTRenderScene(int32_t scene, float x, float y, float w, float h) {}
void RTResizeScene(int32_t scene, int32_t w, int32_t h) {}
void RTSetCamera(int32_t scene, float x, float y, float z, float pitch, float yaw, float roll) {}
int32_t RTAddTexture(int32_t scene, int32_t w, int32_t h, int64_t pData) { return NewHandle(); }
int32_t RTAddLight(int32_t scene, float x, float y, float z, int32_t color, float intensity, float attenuation) { return NewHandle(); }
void RTRemoveLight(int32_t scene, int32_t light) {}
void RTUpdateLight(int32_t scene, int32_t light, float x, float y, float z, int32_t color, float intensity) {}
void RTSetAmbientLight(int32_t scene, int32_t color, float intensity) {}
int32_t RTAddBox(int32_t scene, float x, float y, float z, float sx, float sy, float sz, int32_t color, int32_t cluster, int32_t texture, int32_t faceMask) { return NewHandle(); }
void RTRemoveObject(int32_t scene, int32_t object) {}
void RTSetObjectPos(int32_t scene, int32_t object, float x, float y, float z) {}
void RTSetObjectGlowColor(int32_t scene, int32_t object, int32_t color) {}
void RTSetObjectAvoidCastShadows(int32_t scene, int32_t object, int32_t flag) {}
void RTSetObjectSpecular(int32_t scene, int32_t object, int32_t poly, float constant, float sharpness) {}
void RTSetObjectReflection(int32_t scene, int32_t object, int32_t poly, float constant) {}
void RTSetObjectTexture(int32_t scene, int32_t object, int32_t poly, int32_t texture) {}
