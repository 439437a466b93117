using UnityEngine;

/// <summary>
/// The scene's manager; the scripts reach the one in the scene through instance.
/// </summary>
public abstract class AbstractSceneManager : MonoBehaviour {
    public static AbstractSceneManager instance;

    public SceneState m_State;
    public ScreenShake m_ScreenShake;

    protected virtual void Awake() {
        instance = this;
    }

    /// <summary>
    /// Brings the scene back after the player's death.
    /// </summary>
    public abstract void Reload();
}
