using UnityEngine;

/// <summary>
/// Unity still calls these empty Start and Update methods while enabled.
/// </summary>
public class NewBehaviourScript : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
