using UnityEngine;

/// <summary>
/// Sound names as the audio mixer knows them.
/// </summary>
public class SoundConstants {
    public static readonly string SOUND_RUN = "Run";
    public static readonly string SOUND_JUMP = "Jump";
    public static readonly string SOUND_LANDING = "Landing";
    public static readonly string SOUND_STUCK = "Stuck";
    public static readonly string SOUND_DEATH = "Death";
}
