/// <summary>
/// Shared media-library service: the base version reports no pictures and saves nothing, and
/// platform subclasses replace the instance.
/// </summary>
public class MediaLibraryServices
{
	protected static MediaLibraryServices sInstance = new MediaLibraryServices();
	public static MediaLibraryServices Get { get { return sInstance; } }

	public virtual bool PictureExistsInMediaLibrary(string imgName)
	{
		return false;
	}
	public virtual void SavePictureToMediaLibrary(string srcImgPath, string dstImgPath)
	{
	}
}
