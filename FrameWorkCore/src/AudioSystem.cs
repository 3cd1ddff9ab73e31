using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Collections.Generic;

public class Sound {
    internal int mHandle = -1;
    internal float mLastTimePlayed = -1f;

    //
    // C'tor
    //
    internal Sound(int handle) {
        mHandle = handle;
    }

    //
    // D'tor
    //
    ~Sound() {
        if (mHandle != -1)
            XADestroySound(mHandle);
    }

    //
    // XADestroySound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XADestroySound(int soundHandle);
}

public class SoundSystem {
    // Properties
    public static SoundSystem Get { get; private set; }

    private float mVolume = 1f;

    //
    // Static init
    //
    // static instance initializer
    // called from Core
    public static void Init() {
        Get = new SoundSystem();
    }

    //
    // C'tor
    //
    private SoundSystem() {
        XAInit();
    }

    public void SetVolume(float volume) {
        mVolume = volume >= 0f && volume <= 1f ? volume : mVolume;
    }

    // Methods
    //
    // LoadSound
    //
    // loads sound from file
    // path -> file name to load sounds from
    // pointer to new sound object on success, null on failure
    public Sound LoadSound(string path) {
        int handle = XALoadSound(FileIO.Get.PathPrefix + path);
        if (handle == -1)
            return null;
        else
            return new Sound(handle);
    }

    //
    // PlaySound #1
    //
    // plays previously loaded sound
    // snd -> sound to play
    public void PlaySound(Sound snd) {
        if (SystemTime.Time > snd.mLastTimePlayed + 0.03f) {
            snd.mLastTimePlayed = SystemTime.Time;
            XAPlaySound(snd.mHandle, mVolume);
        }
    }

    //
    // PlaySound #2
    //
    // plays previously loaded sound via resource lookup
    // sndResourceName -> sound resource name to play
    public void PlaySound(string sndResourceName) {
        PlaySound(Core.Get.GetResource<SoundResource>(sndResourceName).Sound);
    }

    //
    // Advance
    //
    // called to advance the audio system
    public void Advance() {
        XAFrame();
        MusicPlayer.Get.Advance();
    }

    //
    // XAInit
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XAInit();

    //
    // XALoadSound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int XALoadSound(String path);

    //
    // XAPlaySound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XAPlaySound(int soundHandle, float volume);

    //
    // XAFrame
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XAFrame();
}

public class MusicPlayer {
    public static MusicPlayer Get { get; } = new MusicPlayer();

    private volatile int mSongHandle = -1;
    private int mCurrentSongIdx = -1;
    private float mVolume = 1f;
    private float mBreakTime = -1f;
    private bool mIsLoading = false;
    private bool mSongStarted = false;
    private List<string> mSongs = new List<string>();
    private List<string> mSongNames = new List<string>();

    public String GetCurrentSongName() {
        if (mCurrentSongIdx < 0)
            return "";
        return mSongNames[mCurrentSongIdx];
    }

    public bool CheckSongStartedAndClearFlag() {
        bool wasStarted = mSongStarted;
        mSongStarted = false;
        return wasStarted;
    }

    //
    // Reset
    //
    // resets the music player
    public void Reset() {
        while (mSongHandle == -2);
        if (mSongHandle != -1) {
            XADestroySound(mSongHandle);
            mSongHandle = -1;
        }
        mCurrentSongIdx = -1;
        mIsLoading = false;
        mVolume = 1f;
        mBreakTime = -1f;
        mSongs.Clear();
        mSongNames.Clear();
    }

    //
    // AddSong
    //
    // adds songs to list to be played
    // fileName -> song filename
    public void AddSong(String fileName, String songName) {
        mSongs.Add(fileName);
        mSongNames.Add(songName);
    }

    //
    // SetVolume
    //
    // sets new playback volume, does not change currently playing song volume
    // volume -> new volume
    public void SetVolume(float volume) {
        if (volume != mVolume) {
            mVolume = volume;
            if (mSongHandle != -1)
                XASetPlayingSoundVolume(mSongHandle, mVolume);
        }
    }

    //
    // SetCurrentDelay
    //
    // sets the time to wait until next song begins to play (to see long enough the last song cover)
    // delay -> time to wait in seconds
    public void SetCurrentDelay(float delay) {
        mBreakTime = delay;
    }

    //
    // Advance
    //
    // called to advance the player states
    public void Advance() {
        // check if loading
        if (mIsLoading) {
            if (mSongHandle == -2) // check if load finished
                return;
            // load finished
            mIsLoading = false;
            if (mSongHandle != -1) { // check if load succeeded
                XAPlaySound(mSongHandle, mVolume);
                mSongStarted = true;
            }
        }

        // check if we need to start playing new song
        if (mSongHandle == -1) {
            // update time counter
            if (mBreakTime < 0)
                mBreakTime = RndGen.GetInt(500, 3000) / 1000f;
            mBreakTime -= SystemTime.Delta;

            // check if times up
            if (mBreakTime < 0 && mSongs.Count > 0) {
                int songIndex = RndGen.GetInt(0, mSongs.Count - 1);
                // check if song should be the same as last one
                if (songIndex == mCurrentSongIdx && mSongs.Count > 1)
                    songIndex = (songIndex == mSongs.Count - 1) ? 0 : songIndex + 1;
                mCurrentSongIdx = songIndex;
                mIsLoading = true;
                mSongHandle = -2;
                Task.Run(() => (mSongHandle = XALoadSound(FileIO.Get.PathPrefix + mSongs[songIndex])));
            }
        }

        // check for end of current song
        if (!mIsLoading && mSongHandle != -1 && XAIsSoundPlaying(mSongHandle) == 0) {
            XADestroySound(mSongHandle);
            mSongHandle = -1;
        }
    }

    //
    // XALoadSound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int XALoadSound(String path);

    //
    // XAPlaySound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XAPlaySound(int soundHandle, float volume);

    //
    // XADestroySound
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XADestroySound(int soundHandle);

    //
    // XASetPlayingSoundVolume
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void XASetPlayingSoundVolume(int soundHandle, float volume);

    //
    // XAIsSoundPlaying
    //
    // DLL Import
    [DllImport("FWBridge.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int XAIsSoundPlaying(int soundHandle);
} // ~ class MusicPlayer
