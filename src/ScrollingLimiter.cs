/*
 * Keeps a 2D point on one side of this object's position by clamping a single coordinate of the
 * point passed in by reference. Initialize stores a frustum size, and ApplyLimit later uses half
 * of it as an offset from the object's transform. The rotation argument decides which axis and
 * which bound each limit side maps to, so the same limiter can serve a view turned in any of four
 * quarter turns. Initialize has to run before ApplyLimit.
 */
using UnityEngine;

public class ScrollingLimiter : MonoBehaviour {

    /// <summary>
    /// Side of the view this limiter guards. Its meaning is re-read for each rotation passed to
    /// ApplyLimit, so one value can clamp either axis from either side.
    /// </summary>
    public Direction m_LimitDirection;
    private Vector2 m_frustrumSize;
    private float m_limitedValue;

    /// <summary>
    /// Until this runs the frustum size is zero, so every limit equals the limiter's own x or y
    /// coordinate.
    /// </summary>
    public void Initialize(Vector2 a_frustrumSize) {
        m_frustrumSize = a_frustrumSize;
    }

    /// <summary>
    /// The outer switch picks the rotation and the inner one picks the limit side. Each pair clamps
    /// exactly one axis, either capping it from above or flooring it from below, and leaves the
    /// other axis as it was. The half-frustum offset means a rectangle of that size centred on
    /// a_position stops with its edge at the limiter.
    /// </summary>
    public void ApplyLimit(Direction a_Rotation, ref Vector2 a_position) {
        float limite = 0;

        // A rotation matching none of the four cases, or a limit side matching none of the inner
        // cases, leaves a_position unchanged.
        switch (a_Rotation) {
            case Direction.TOP:
                switch (m_LimitDirection) {
                    case Direction.TOP:
                        // Worked case: limiter at y = 10 with a frustum 6 high gives a limit of 7.
                        // A point at y = 9 becomes 7 and a point at y = 5 stays as it is.
                        limite = transform.position.y - m_frustrumSize.y / 2;
                        a_position.y = a_position.y > limite ? limite : a_position.y;
                        break;
                    case Direction.BOTTOM:
                        limite = transform.position.y + m_frustrumSize.y / 2;
                        a_position.y = a_position.y < limite ? limite : a_position.y;
                        break;
                    case Direction.LEFT:
                        limite = transform.position.x + m_frustrumSize.x / 2;
                        a_position.x = a_position.x < limite ? limite : a_position.x;
                        break;
                    case Direction.RIGHT:

                        limite = transform.position.x - m_frustrumSize.x / 2;
                        a_position.x = a_position.x > limite ? limite : a_position.x;
                        break;
                }
                break;
            case Direction.RIGHT:
                // One quarter turn on from TOP: the sides that clamped y there now clamp x, and
                // the ones that clamped x now clamp y.
                switch (m_LimitDirection) {
                    case Direction.RIGHT:
                        limite = transform.position.y - m_frustrumSize.y / 2;
                        a_position.y = a_position.y > limite ? limite : a_position.y;
                        break;
                    case Direction.LEFT:
                        limite = transform.position.y + m_frustrumSize.y / 2;
                        a_position.y = a_position.y < limite ? limite : a_position.y;
                        break;
                    case Direction.TOP:
                        limite = transform.position.x + m_frustrumSize.x / 2;
                        a_position.x = a_position.x < limite ? limite : a_position.x;
                        break;
                    case Direction.BOTTOM:

                        limite = transform.position.x - m_frustrumSize.x / 2;
                        a_position.x = a_position.x > limite ? limite : a_position.x;
                        break;
                }
                break;
            case Direction.BOTTOM:
                // With BOTTOM, each side takes the role its opposite had under TOP; for example
                // BOTTOM now caps y from above.
                switch (m_LimitDirection) {
                    case Direction.BOTTOM:
                        limite = transform.position.y - m_frustrumSize.y / 2;
                        a_position.y = a_position.y > limite ? limite : a_position.y;
                        break;
                    case Direction.TOP:
                        limite = transform.position.y + m_frustrumSize.y / 2;
                        a_position.y = a_position.y < limite ? limite : a_position.y;
                        break;
                    case Direction.RIGHT:
                        limite = transform.position.x + m_frustrumSize.x / 2;
                        a_position.x = a_position.x < limite ? limite : a_position.x;
                        break;
                    case Direction.LEFT:

                        limite = transform.position.x - m_frustrumSize.x / 2;
                        a_position.x = a_position.x > limite ? limite : a_position.x;
                        break;
                }
                break;
            case Direction.LEFT:
                // With LEFT, the roles are those of RIGHT with every side swapped for its
                // opposite.
                switch (m_LimitDirection) {
                    case Direction.LEFT:
                        limite = transform.position.y - m_frustrumSize.y / 2;
                        a_position.y = a_position.y > limite ? limite : a_position.y;
                        break;
                    case Direction.RIGHT:
                        limite = transform.position.y + m_frustrumSize.y / 2;
                        a_position.y = a_position.y < limite ? limite : a_position.y;
                        break;
                    case Direction.BOTTOM:
                        limite = transform.position.x + m_frustrumSize.x / 2;
                        a_position.x = a_position.x < limite ? limite : a_position.x;
                        break;
                    case Direction.TOP:

                        limite = transform.position.x - m_frustrumSize.x / 2;
                        a_position.x = a_position.x > limite ? limite : a_position.x;
                        break;
                }
                break;
        }
    }
}
