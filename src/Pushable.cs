using UnityEngine;

/// <summary>
/// A block that falls and collides, and that the player pushes along the ground.
/// </summary>
public class Pushable : MovableController {
    /// <summary>
    /// Moves toward a_Direction at the pusher's pushing speed until StopPushing.
    /// </summary>
    public void StartPushing(Direction a_Direction, WillisPlayerController a_Pusher) {
        m_Velocity.x = (a_Direction == Direction.RIGHT ? 1 : -1) * a_Pusher.m_MaxPushingVelocity;
    }

    public void StopPushing() {
        m_Velocity.x = 0;
    }
}
