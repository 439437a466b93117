/*
 * Moves a box-shaped object by casting rays from its edges against chosen layers, so it stops at
 * walls, lands on ground and rides moving Movables. Awake sums the layer masks, sizes the ray
 * arrays and lays out ray origins. Each Update casts the rays and fills per-direction flags,
 * objects, layers and distances. Each LateUpdate fires enter and exit events on flag changes,
 * clamps the step to the measured gaps, applies gravity and zeroes velocity into solid contacts; a
 * bottom contact with a Movable registers this object as its rider.
 */
using UnityEngine;
using System;

public class MovableController : Movable {
	public delegate void MovableEvent(GameObject a_Object, Direction a_Direction);

	[HideInInspector]
	public MovableEvent OnEnterCollision;

	[HideInInspector]
	public MovableEvent OnExitCollision;

	protected Vector2[] m_RayOrigins;
	protected Vector2[] m_RayDirections;

	[Space(1), Space(1)]
	[Header("Raycasting settings")]
	public SingleUnityLayer[] m_StrongCollisionLayers;
	public SingleUnityLayer[] m_OneWayCollisionLayers; // Must collide only from the top
	public Vector2 m_CollisionBoxCenter; // Relative to the transform position
	public Vector2 m_CollisionBoxSize;
	public float m_CollisionMargin;
	[Range(2, 64)]
	public int m_HorizontalRayCount = 2;
	[Range(2, 64)]
	public int m_VerticalRayCount = 2;
	public int m_strongCollisionLayerMask;
	public int m_oneWayCollisionLayerMask;
	public int m_extraCollisionLayerMask;

	protected Movable m_OnObject;

	[Header("Other settings")]
	[Space(4), Space(1)]
	public bool m_Debug;

	[HideInInspector]
	public bool m_StrongCollides = true;
	public bool m_AffectedByGravity = true;

	/// <summary>
	/// Per-direction arrays are indexed top, right, bottom, left, matching the ray block order and
	/// VECTORS_DIRECTION; the Old copies keep last frame's values so changes can be detected.
	/// </summary>
	protected bool[] m_CollisionFlagsOld = new bool[Enum.GetValues(typeof(Direction)).Length];
	public bool[] m_CollisionFlags = new bool[ Enum.GetValues(typeof(Direction)).Length ];
	public GameObject[] m_CollisionObjects = new GameObject[ Enum.GetValues(typeof(Direction)).Length ];
	public float[] m_CollisionDistances = new float[ Enum.GetValues(typeof(Direction)).Length ];
	public float[] m_CollisionDistancesOld = new float[ Enum.GetValues(typeof(Direction)).Length ];
	protected int[] m_CollisionLayers = new int[ Enum.GetValues(typeof(Direction)).Length ];

	int[] m_collisionLayerMask = new int[ Enum.GetValues(typeof(Direction)).Length ];

	/// <summary>
	/// Exclusive end index of each direction's ray block; with 2 vertical and 3 horizontal rays
	/// they are 2, 5, 7, 10, and the four corner rays follow at 10 to 13.
	/// </summary>
	int[] m_RaysIndexes = new int[ Enum.GetValues(typeof(Direction)).Length ];

	public override void Awake(){
		base.Awake();
		initialize();
		OnEnterCollision += processEnterCollision;
		OnExitCollision += processExitCollision;
		// Runs after initialize so the ray arrays already have their final size; BuildRays only
		// fills their elements.
		BuildRays(ref m_RayOrigins, ref m_RayDirections);
	}

	protected virtual void initialize(){
		
		m_RaysIndexes[0] = m_VerticalRayCount;
		m_RaysIndexes[1] = m_VerticalRayCount + m_HorizontalRayCount;
		m_RaysIndexes[2] = 2*m_VerticalRayCount + m_HorizontalRayCount;
		m_RaysIndexes[3] = 2*m_VerticalRayCount + 2*m_HorizontalRayCount;
		m_RayOrigins = new Vector2[ m_HorizontalRayCount * 2 + m_VerticalRayCount * 2 + 4 ];
		m_RayDirections = new Vector2[ m_HorizontalRayCount * 2 + m_VerticalRayCount * 2 + 4 ];

		m_strongCollisionLayerMask = 0;
		m_oneWayCollisionLayerMask = 0;

		foreach(SingleUnityLayer l in m_StrongCollisionLayers){
			m_strongCollisionLayerMask |= l.Mask;
		}
		foreach(SingleUnityLayer l in m_OneWayCollisionLayers){
			m_oneWayCollisionLayerMask |= l.Mask;
		}

		m_collisionLayerMask[0] = m_strongCollisionLayerMask;
		m_collisionLayerMask[1] = m_strongCollisionLayerMask;
		m_collisionLayerMask[2] = m_strongCollisionLayerMask | m_oneWayCollisionLayerMask;
		m_collisionLayerMask[3] = m_strongCollisionLayerMask;
	}

	protected virtual float GetGravity(){
		return m_AffectedByGravity && !m_Kinematic ? PhysicsConstants.GRAVITY : 0.0f;
	}

	protected override void checkCollisions(){
		Vector2 origin = (Vector2)transform.position + m_CollisionBoxCenter;
		RaycastHit2D hit;
		
		for(int i = 0; i < m_RayOrigins.Length-4; i++){

			// Picks the direction from the block the ray index falls in.
			int iDir = i < m_RaysIndexes[0] ? (int)Direction.TOP : ( i < m_RaysIndexes[1] ? (int)Direction.RIGHT : (i < m_RaysIndexes[2] ? (int)Direction.BOTTOM : (int)Direction.LEFT) );

			// The ray starts RAYCAST_DELTA plus this frame's step behind the edge, so a surface
			// touched or about to be passed is still found. Example: falling at 300 with dt 0.02
			// gives a step of 6 along the down ray and a back-off of 7.
			float backOffset = PhysicsConstants.RAYCAST_DELTA + Vector2.Dot(m_Velocity*Time.deltaTime, m_RayDirections[i]);
			// One-way layers count only for bottom rays while not rising, so the object passes up
			// through them and lands on top.
			hit = Physics2D.Raycast(origin + m_RayOrigins[i] - backOffset*m_RayDirections[i], m_RayDirections[i], PhysicsConstants.RAYCAST_MAXDISTANCE, m_strongCollisionLayerMask | m_extraCollisionLayerMask | ( m_Velocity.y <= 0.0f && iDir == (int)Direction.BOTTOM ? m_oneWayCollisionLayerMask : 0 ));
			if( hit.collider != null ){
				m_CollisionObjects[iDir] = hit.collider.gameObject;
				m_CollisionLayers[iDir] = m_CollisionObjects[iDir].layer;
				// Subtracting the back-off gives the gap from the real edge; in the example, a hit
				// at 10 leaves 3.
				m_CollisionDistances[iDir] = hit.distance - backOffset*m_RayDirections[i].magnitude;
				if( m_Debug ){
					Debug.DrawRay(origin + m_RayOrigins[i], m_RayDirections[i] * hit.distance, Color.green, 0.1f);
				}
				// Contact when the gap fits in this frame's step: 3 <= 6 collides. If no ray in a
				// block collides, the block's last ray leaves its values.
				bool collides = m_CollisionDistances[iDir] <= Vector2.Dot(m_Velocity*Time.deltaTime, m_RayDirections[i]);
				m_CollisionFlags[iDir] = collides;
				// A colliding ray ends its block early, so its object and distance are the ones
				// kept.
				if( collides ){
					i = m_RaysIndexes[iDir]-1; // Trick the loop
				}
			}else{
				// With no hit the distance is set to the maximum, so no step shorter than that is
				// clamped.
				m_CollisionLayers[iDir] = 0;
				m_CollisionFlags[iDir] = false;
				m_CollisionObjects[iDir] = null;
				m_CollisionDistances[iDir] = PhysicsConstants.RAYCAST_MAXDISTANCE;
			}
		}

		// Corner rays catch an edge met diagonally; they run only when no side ray found contact
		// and the object moves horizontally.
		if( !m_CollisionFlags[0] && !m_CollisionFlags[1] && !m_CollisionFlags[2] && !m_CollisionFlags[3] && Mathf.Abs(m_Velocity.x) > 0.0f ){
			for(int i = m_RayOrigins.Length-4; i < m_RayOrigins.Length; i++){
				// Only corners facing the motion cast, and they cast along the velocity itself
				// rather than their diagonal.
				if( Vector2.Dot(m_Velocity, m_RayDirections[i]) > 0 ){
					Vector2 dir = m_Velocity.normalized;
					float d = PhysicsConstants.RAYCAST_DELTA;
					hit = Physics2D.Raycast(origin + m_RayOrigins[i] - d*dir, dir, PhysicsConstants.RAYCAST_MAXDISTANCE, m_strongCollisionLayerMask | m_extraCollisionLayerMask);
					if( hit.collider != null ){
						bool break_outer = false;
						for(int j = 0; j < 4; j++){
							float scalar = Vector2.Dot(dir, PhysicsConstants.VECTORS_DIRECTION[j]);
							if( scalar > 0 ){
								m_CollisionObjects[j] = hit.collider.gameObject;
								m_CollisionLayers[j] = m_CollisionObjects[j].layer;
								// Gap along each axis the motion points into, from the corner to
								// the hit point, compared with the step's size on that axis.
								m_CollisionDistances[j] = Vector2.Dot(hit.point - (origin + m_RayOrigins[i]), PhysicsConstants.VECTORS_DIRECTION[j]);
								bool collides = m_CollisionDistances[j] <= Mathf.Abs(Vector2.Dot(m_Velocity*Time.deltaTime, PhysicsConstants.VECTORS_DIRECTION[j]));
								m_CollisionFlags[j] = collides;
								if( collides ){
									break_outer = true;
								}
							}
						}
						if( break_outer ){
							break;
						}
					}
				}
			}
		}
		
	}

	/// <summary>
	/// m_CollisionLayers holds a layer index, so it is shifted into a bit to test; with no hit the
	/// stored layer is 0, so bit 0 decides.
	/// </summary>
	protected bool checkDirectionAgainstMask( int a_Mask, Direction a_Direction ){
		return ( a_Mask & ( 1 << m_CollisionLayers[(int)a_Direction] ) ) != 0;
	}

	/// <summary>
	/// Treats one-way layers as solid too; checkCollisions already leaves them out of every ray but
	/// bottom rays while not rising.
	/// </summary>
	protected bool checkIfLayerIsStrongCollision( Direction a_Direction){
		return checkDirectionAgainstMask(m_strongCollisionLayerMask | m_oneWayCollisionLayerMask, a_Direction);
	}

	protected override void processMovement(){
		limitVelocity();
		Vector2 delta = m_Velocity * Time.deltaTime;
		// Events fire only on a flag change, so enter and exit each fire once per contact; a
		// bottom enter registers the rider through processEnterCollision.
		for(int i = 0; i < m_CollisionFlags.Length; i++){
			if( m_CollisionFlagsOld[i] != m_CollisionFlags[i] ){
				if( m_CollisionFlags[i] && OnEnterCollision != null ){
					OnEnterCollision( m_CollisionObjects[i], (Direction)i );
				}
				if( !m_CollisionFlags[i] && OnExitCollision != null ){
					OnExitCollision( m_CollisionObjects[i], (Direction)i );
				}	
			}
			m_CollisionFlagsOld[i] = m_CollisionFlags[i];
			m_CollisionDistancesOld[i] = m_CollisionDistances[i];
		}
		// Stepping straight from one object onto another keeps bottom contact, so no event fires;
		// the carrier is taken again from the object now below.
		if( m_CollisionFlags[(int)Direction.BOTTOM] && m_CollisionObjects[(int)Direction.BOTTOM].GetComponent<Movable>() != m_OnObject ){
			removeOnObject();
			addOnObject(Direction.BOTTOM);
		}
		// Each check shortens the step to end exactly at the surface: falling 6 with a gap of 3
		// makes delta.y -3. Only solid layers clamp, and only while m_StrongCollides is set.
		if( delta.x < 0.0f && m_CollisionDistances[(int)Direction.LEFT] <= -delta.x && checkIfLayerIsStrongCollision(Direction.LEFT) && m_StrongCollides ){
			delta.x = -m_CollisionDistances[(int)Direction.LEFT];
		}

		if( delta.x > 0.0f && m_CollisionDistances[(int)Direction.RIGHT] <= delta.x && checkIfLayerIsStrongCollision(Direction.RIGHT) && m_StrongCollides ){
			delta.x = m_CollisionDistances[(int)Direction.RIGHT];
		}

		if( delta.y < 0.0f && m_CollisionDistances[(int)Direction.BOTTOM] <= -delta.y && checkIfLayerIsStrongCollision(Direction.BOTTOM) && m_StrongCollides ){
			delta.y = -m_CollisionDistances[(int)Direction.BOTTOM];
		}

		if( delta.y > 0.0f && m_CollisionDistances[(int)Direction.TOP] <= delta.y && checkIfLayerIsStrongCollision(Direction.TOP) && m_StrongCollides ){
			delta.y = m_CollisionDistances[(int)Direction.TOP];
		}

		applyGravity();

		if( m_CollisionFlags[(int)Direction.LEFT] && m_Velocity.x < 0.0f && checkIfLayerIsStrongCollision(Direction.LEFT) && m_StrongCollides ){
			m_Velocity.x = 0.0f;
		}

		if( m_CollisionFlags[(int)Direction.RIGHT] && m_Velocity.x > 0.0f && checkIfLayerIsStrongCollision(Direction.RIGHT) && m_StrongCollides ){
			m_Velocity.x = 0.0f;
		}

		if( m_CollisionFlags[(int)Direction.TOP] && m_Velocity.y > 0.0f && checkIfLayerIsStrongCollision(Direction.TOP) && m_StrongCollides ){
			m_Velocity.y = 0.0f;
		}

		// On ground, vertical speed follows a descending carrier so contact with a platform moving
		// down is kept; otherwise it is zero.
		if( m_CollisionFlags[(int)Direction.BOTTOM] && checkIfLayerIsStrongCollision(Direction.BOTTOM) && m_StrongCollides ){
			m_Velocity.y = m_OnObject != null && m_OnObject.m_Velocity.y < 0.0f ? m_OnObject.m_Velocity.y : 0.0f;
		}

		transform.localPosition += delta.x * Vector3.right;
		transform.localPosition += delta.y * Vector3.up;
	}

	/// <summary>
	/// Gravity is skipped while bottom contact holds (index 2), so a grounded object gains no
	/// downward speed.
	/// </summary>
	protected virtual void applyGravity(){
		if( !m_CollisionFlags[2] ){
			m_Velocity.y -= Time.deltaTime * GetGravity();
		}
	}

	/// <summary>
	/// Own velocity plus the carrier's, since m_Velocity alone is relative to the object it rides.
	/// </summary>
	public Vector2 GetComputedVelocity(){
		return m_Velocity + (m_OnObject != null ? m_OnObject.m_Velocity : Vector2.zero );
	}

	/// <summary>
	/// Origins are offsets from the box center; side rays are inset by m_CollisionMargin and spread
	/// evenly, which needs counts of at least 2. Example: a 32 by 48 box, margin 2, 3 horizontal
	/// and 2 vertical rays gives right rays at y -22, 0, 22 and top rays at x -14, 14.
	/// </summary>
	public void BuildRays( ref Vector2[] a_RayOrigins, ref Vector2[] a_RayDirections ){
		float delta = (m_CollisionBoxSize.y-m_CollisionMargin*2)/(m_HorizontalRayCount-1);
		float marginDelta = (m_CollisionBoxSize.x-m_CollisionMargin*2)/(m_VerticalRayCount-1);

		int position = 0;
		Vector2 top = (m_CollisionBoxSize.x/2.0f - m_CollisionMargin) * Vector2.left + m_CollisionBoxSize.y/2.0f * Vector2.up;
		for(int i = 0; i < m_VerticalRayCount; i++){
			a_RayOrigins[position] = top + Vector2.right * marginDelta * i;
			a_RayDirections[position] = Vector2.up;
			position++;
		}
		Vector2 right = m_CollisionBoxSize.x/2.0f * Vector2.right + (m_CollisionBoxSize.y/2.0f - m_CollisionMargin) * Vector2.down;
		for(int i = 0; i < m_HorizontalRayCount; i++){
			a_RayOrigins[position] = right + Vector2.up * delta * i;
			a_RayDirections[position] = Vector2.right;
			position++;
		}
		Vector2 bottom = (m_CollisionBoxSize.x/2.0f - m_CollisionMargin) * Vector2.left + m_CollisionBoxSize.y/2.0f * Vector2.down;
		for(int i = 0; i < m_VerticalRayCount; i++){
			a_RayOrigins[position] = bottom + Vector2.right * marginDelta * i;
			a_RayDirections[position] = Vector2.down;
			position++;
		}
		Vector2 left = m_CollisionBoxSize.x/2.0f * Vector2.left + (m_CollisionBoxSize.y/2.0f - m_CollisionMargin) * Vector2.down;
		for(int i = 0; i < m_HorizontalRayCount; i++){
			a_RayOrigins[position] = left + Vector2.up * delta * i;
			a_RayDirections[position] = Vector2.left;
			position++;
		}
		a_RayOrigins[position] = m_CollisionBoxSize.x/2.0f * Vector2.right + m_CollisionBoxSize.y/2.0f * Vector2.up;
		a_RayDirections[position] = Vector2.up + Vector2.right;
		position++;
		a_RayOrigins[position] = m_CollisionBoxSize.x/2.0f * Vector2.right + m_CollisionBoxSize.y/2.0f * Vector2.down;
		a_RayDirections[position] = Vector2.down + Vector2.right;
		position++;
		a_RayOrigins[position] = m_CollisionBoxSize.x/2.0f * Vector2.left + m_CollisionBoxSize.y/2.0f * Vector2.down;
		a_RayDirections[position] = Vector2.down + Vector2.left;
		position++;
		a_RayOrigins[position] = m_CollisionBoxSize.x/2.0f * Vector2.left + m_CollisionBoxSize.y/2.0f * Vector2.up;
		a_RayDirections[position] = Vector2.up + Vector2.left;
		position++;
	}

	protected virtual void processEnterCollision( GameObject a_Object, Direction a_Direction ){
		if( a_Direction == Direction.BOTTOM ){
			addOnObject(Direction.BOTTOM);
		}
	}

	protected virtual void processExitCollision( GameObject a_Object, Direction a_Direction ){
		if( a_Direction == Direction.BOTTOM ){
			removeOnObject();
		}
	}

	/// <summary>
	/// If the object below has no Movable, m_OnObject ends up null and nothing carries this object.
	/// </summary>
	protected void addOnObject( Direction a_Direction ){
		if( m_CollisionObjects[(int)a_Direction] != null ){
			m_OnObject = m_CollisionObjects[(int)a_Direction].GetComponent<Movable>();
			if( m_OnObject != null ){
				m_OnObject.AddOnTop(this);
			}
		}
	}

	protected void removeOnObject(){
		if( m_OnObject != null ){
			m_OnObject.RemoveOnTop(this);
			Debug.Log("Quitting platform");
			m_OnObject = null;
		}
	}
}
