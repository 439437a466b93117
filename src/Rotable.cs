using UnityEngine;

/// <summary>
/// Sits on a tile map that the world rotation turns.
/// </summary>
public class Rotable : MonoBehaviour {
    /// <summary>
    /// Quarter turns of the map, counter-clockwise, from 0 to 3.
    /// </summary>
    public int m_CurrentRotation;
}
