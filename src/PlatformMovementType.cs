using UnityEngine;

/// <summary>
/// How a platform gets back to its start: straight from the last point, or back along its path.
/// </summary>
public enum PlatformMovementType {
    Loop, BackAndForth
}
