using UnityEngine;

/// <summary>
/// The manager of a level scene.
/// </summary>
public class GameSceneManager : AbstractSceneManager {
    /// <summary>
    /// Brings the dead player back at the checkpoint.
    /// </summary>
    public override void Reload() {
        FindObjectOfType<WillisPlayerController>().Respawn();
    }
}
