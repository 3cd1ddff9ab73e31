/// <summary>
/// Setting SoundId resolves the sound resource and plays it at once; reading it returns an empty
/// Ref.
/// </summary>
public class SoundPlayer : BaseElement {
    public Ref SoundId {
        get { return new Ref(null); }
        set {
            SoundResource snd = null;
            ResourceRef(ref snd, value);
            if (snd != null) {
                SoundSystem.Get.PlaySound(snd.Sound);
            }
        }
    }
} // ~ class SoundPlayer
