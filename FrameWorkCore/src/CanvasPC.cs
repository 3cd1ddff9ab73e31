/*
 * Decodes an image file, read as bytes through FileIO, into a raw 32-bit ARGB pixel array; Init
 * installs this class as the shared Canvas instance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

public class CanvasPC : Canvas
{
    internal static void Init() { sInstance = new CanvasPC(); }

    private CanvasPC() { }

    public override byte[] GetImagePixels(string path, out int width, out int height)
    {
        try
        {
            System.Drawing.Bitmap bmp = new Bitmap(new System.IO.MemoryStream(FileIO.Get.ReadBinaryFile(path)));

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The bits are locked as 32bpp ARGB, so each pixel takes 4 bytes and the stride
            // divided by 4 gives the row width in pixels. The copied array is width*height*4
            // bytes.
            width = bmpData.Stride / 4;
            height = bmpData.Height;

            int size = width * height * 4;
            byte[] pixels = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, pixels, 0, size);

            bmp.UnlockBits(bmpData);
            bmp.Dispose();

            return pixels;
        }
        catch (ArgumentException)
        {
            // Data that Bitmap rejects with an ArgumentException yields null and a zero size.
            width = height = 0;
            return null;
        }
    }
}
