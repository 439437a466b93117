/*
 * Shared tuning values for the movement code: gravity, velocity caps, raycast back-off and reach,
 * and the four axis directions in top, right, bottom, left order.
 */
using UnityEngine;

public class PhysicsConstants {

	public static float GRAVITY = 981.0f;
	public static float MAX_Y_VELOCITY_DSC = 600.0f;
	public static float MAX_Y_VELOCITY_ASC = 1000.0f;
	public static float MAX_X_VELOCITY = 3000.0f;
	public static float RAYCAST_DELTA = 1.0f;
	public static float PHYSICS_PRECISION = 0.01f;
	public static float RAYCAST_MAXDISTANCE = 256.0f;
	public static Vector2[] VECTORS_DIRECTION = new Vector2[]{ Vector2.up, Vector2.right, Vector2.down, Vector2.left };
}
