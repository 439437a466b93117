// Stand-ins for the plug-ins the scripts use: 2D Toolkit's sprite and sprite animator, Master
// Audio's sound calls and LeanTween's easing types. Nothing is drawn or heard.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class tk2dSprite : MonoBehaviour {
    public bool FlipX;
    public Color color = Color.white;
    public tk2dSpriteDefinition CurrentSprite { get; private set; }

    public void SetSprite(string a_Name) {
        CurrentSprite = new tk2dSpriteDefinition { name = a_Name };
    }
}

public class tk2dSpriteDefinition {
    public string name;
}

/// <summary>Remembers the clip it was told to play; every clip loops.</summary>
public class tk2dSpriteAnimator : MonoBehaviour {
    public tk2dSpriteAnimationClip CurrentClip { get; private set; }
    public bool Playing { get { return CurrentClip != null; } }

    public void Play(string a_Name) {
        CurrentClip = new tk2dSpriteAnimationClip { name = a_Name };
    }

    public bool IsPlaying(string a_Name) {
        return Playing && CurrentClip.name == a_Name;
    }
}

public class tk2dSpriteAnimationClip {
    public string name;
}

public enum LeanTweenType {
    linear
}

namespace DarkTonic.MasterAudio {
    /// <summary>Keeps which sounds are playing: a sound plays for SOUND_LENGTH seconds from its last PlaySound, or until stopped.</summary>
    public static class MasterAudio {
        public static float SOUND_LENGTH = 0.5f;
        internal static Dictionary<string, float> s_endTimes = new Dictionary<string, float>();

        public static void PlaySound(string a_Sound) {
            s_endTimes[a_Sound] = Time.time + SOUND_LENGTH;
        }

        public static void StopAllOfSound(string a_Sound) {
            s_endTimes.Remove(a_Sound);
        }

        public static string[] Playing {
            get { return s_endTimes.Where(s => s.Value > Time.time).Select(s => s.Key).OrderBy(s => s).ToArray(); }
        }
    }
}
