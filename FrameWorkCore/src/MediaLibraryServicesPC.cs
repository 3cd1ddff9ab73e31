/*
 * Uses the user's Pictures folder as the media library: names resolve to a fixed subfolder there,
 * and a save copies the source file's bytes through FileIO.
 */
using System;
using System.IO;

internal class MediaLibraryServicesPC : MediaLibraryServices
{
	public static void Init()
	{
		sInstance = new MediaLibraryServicesPC();
	}

	public override bool PictureExistsInMediaLibrary(string imgName)
	{
		return File.Exists(GetFullPathInMyPicturesFolder(imgName));
	}
	public override void SavePictureToMediaLibrary(string srcImgPath, string dstImgPath)
	{
		FileIO.Get.WriteBinaryFile(GetFullPathInMyPicturesFolder(dstImgPath), FileIO.Get.ReadBinaryFile(srcImgPath));
	}

	private string GetFullPathInMyPicturesFolder(string relPath)
	{
		string picturesLibrary = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		// A backslash separator is added only when the folder path does not already end in a slash
		// or backslash.
		return picturesLibrary + (picturesLibrary.EndsWith("\\") || picturesLibrary.EndsWith("/") ? "" : "\\") + "UniverseQuiz\\" + relPath;
	}
}
