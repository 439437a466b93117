using UnityEngine;

/// <summary>
/// A MovableController driven by the keys: it runs on the ground, turns, and jumps.
/// </summary>
public class PlayerController : MovableController {
    public delegate void PlayerEvent();

    public static readonly KeyCode KEY_LEFT = KeyCode.LeftArrow;
    public static readonly KeyCode KEY_RIGHT = KeyCode.RightArrow;
    public static readonly KeyCode KEY_ACTION_1 = KeyCode.Space;
    public static readonly KeyCode KEY_LEFT_TRIGGER = KeyCode.Q;
    public static readonly KeyCode KEY_RIGHT_TRIGGER = KeyCode.E;

    [Header("Player settings")]
    public float m_GroundMaxSpeed;
    public float m_GroundAcceleration;
    public float m_JumpVelocity;
    /// <summary>
    /// Each jump since the last landing is weaker by this share.
    /// </summary>
    public float m_MultipleJumpDecay;

    public bool m_CanMove = true;
    public bool m_CanJump = true;
    public int m_FacingDirection = 1;
    /// <summary>
    /// A speed, applied in the facing direction.
    /// </summary>
    public float m_DesiredVelocity;
    public int m_JumpsCount;

    public PlayerEvent m_OnDirectionChange;
    public PlayerEvent m_OnJump;
    public PlayerEvent m_OnLand;

    public override void Update() {
        base.Update();
        if (m_CanMove) {
            // In the air the keys are not read, so the speed set at take-off carries on.
            if (isPlayerMovingFree()) {
                int l_direction = leftKeyPressed() ? -1 : (rightKeyPressed() ? 1 : 0);
                if (l_direction != 0 && l_direction != m_FacingDirection) {
                    m_FacingDirection = l_direction;
                    if (m_OnDirectionChange != null) {
                        m_OnDirectionChange();
                    }
                }
                m_DesiredVelocity = l_direction != 0 ? GetMaxGroundSpeed() : 0;
            }
            m_Velocity.x = Mathf.MoveTowards(m_Velocity.x, m_FacingDirection * m_DesiredVelocity, GetGroundSpeedAcceleration() * Time.deltaTime);
        }
        processJump();
    }

    protected virtual bool isPlayerMovingFree() {
        return m_CollisionFlags[(int)Direction.BOTTOM];
    }

    /// <summary>
    /// Jumps from the ground, each jump since the last landing weaker by m_MultipleJumpDecay;
    /// releasing the jump key while rising halves the rise speed.
    /// </summary>
    protected virtual void processJump() {
        if (m_CollisionFlags[(int)Direction.BOTTOM] && m_CanJump && jumpKeyWasPressed()) {
            // Cleared now, else this frame's movement takes the jump for standing on the ground.
            m_CollisionFlags[(int)Direction.BOTTOM] = false;
            m_Velocity.y = m_JumpVelocity * Mathf.Pow(1 - m_MultipleJumpDecay, m_JumpsCount);
            m_JumpsCount++;
            if (m_OnJump != null) {
                m_OnJump();
            }
        } else if (jumpKeyWasReleased() && m_Velocity.y > 0) {
            m_Velocity.y /= 2;
        }
    }

    protected override void processEnterCollision(GameObject a_Object, Direction a_Direction) {
        base.processEnterCollision(a_Object, a_Direction);
        if (a_Direction == Direction.BOTTOM) {
            m_JumpsCount = 0;
            if (m_OnLand != null) {
                m_OnLand();
            }
        }
    }

    protected virtual float GetMaxGroundSpeed() {
        return m_GroundMaxSpeed;
    }

    protected virtual float GetGroundSpeedAcceleration() {
        return m_GroundAcceleration;
    }

    protected bool leftKeyPressed() {
        return Input.GetKey(KEY_LEFT);
    }

    protected bool rightKeyPressed() {
        return Input.GetKey(KEY_RIGHT);
    }

    protected bool action1WasPressed() {
        return Input.GetKeyDown(KEY_ACTION_1);
    }

    protected bool action1WasReleased() {
        return Input.GetKeyUp(KEY_ACTION_1);
    }

    protected bool leftTriggerWasPressed() {
        return Input.GetKeyDown(KEY_LEFT_TRIGGER);
    }

    protected bool leftTriggerWasReleased() {
        return Input.GetKeyUp(KEY_LEFT_TRIGGER);
    }

    protected bool rightTriggerWasPressed() {
        return Input.GetKeyDown(KEY_RIGHT_TRIGGER);
    }

    protected bool rightTriggerWasReleased() {
        return Input.GetKeyUp(KEY_RIGHT_TRIGGER);
    }

    protected virtual bool jumpKeyWasPressed() {
        return action1WasPressed();
    }

    protected virtual bool jumpKeyWasReleased() {
        return action1WasReleased();
    }
}
