using UnityEngine;

/// <summary>
/// One layer, picked in the scene by its index.
/// </summary>
[System.Serializable]
public class SingleUnityLayer {
    public int m_LayerIndex;

    public int Mask {
        get {
            return 1 << m_LayerIndex;
        }
    }
}
