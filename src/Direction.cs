using UnityEngine;

/// <summary>
/// Clockwise from the top; arrays are indexed by it and PhysicsConstants.VECTORS_DIRECTION
/// follows it. RIGHT is 1, the value of a facing to the right.
/// </summary>
public enum Direction {
    TOP, RIGHT, BOTTOM, LEFT
}
