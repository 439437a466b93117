using UnityEngine;

/// <summary>
/// The scene's one respawn point, with the facing to respawn with. It starts where the scene
/// places it.
/// </summary>
public class Checkpoint : MonoBehaviour {
    public int m_FacingDirection = 1;

    public Vector3 GetPosition() {
        return transform.position;
    }

    public void PlaceCheckpoint(Vector3 a_Position) {
        transform.position = a_Position;
    }
}
