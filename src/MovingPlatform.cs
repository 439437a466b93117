using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MovingPlatform : MonoBehaviour {

	private List<Vector3> m_path = new List<Vector3>(); // List of path positions
	private Transform m_Platform; // The platform to be moved
	private Movable m_PlatformMovable;

	public PlatformMovementType m_MovementType; // How to get back to the start (loop or back and forth)
	public LeanTweenType m_EaseType = LeanTweenType.linear; // How to get from a to b

	public float m_Speed;

	public int m_CurrentIndex; // Index to current position

	private Color m_LightGreen = new Color(0, 1, 0, 0.25F);

	public bool m_StartOnAwake;

	private Coroutine m_Coroutine;

	WaitForEndOfFrame m_wait = new WaitForEndOfFrame();

	/// <summary>
	/// Path point 0 is this object's own position, followed by the children of "Path" in order;
	/// "Platform" is the child that travels.
	/// </summary>
	private void Awake ()
	{ 
		m_Platform = transform.FindChild("Platform");
		m_PlatformMovable = m_Platform.GetComponent<Movable>();
		// Add the platforms starting position as first index
		m_path.Add(this.transform.position);
		for (int ii = 0; ii < transform.FindChild("Path").childCount; ii++)
		{ 
			// Add all the other index positions from the path gameobject
			m_path.Add(transform.FindChild("Path").GetChild(ii).position);
		}
	}

	private void Start(){
		if( m_StartOnAwake ){
			processMovement();
		}
	}

	private void OnDrawGizmos ()
	{ 
		Vector3 currentPosition = this.transform.position;

		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(currentPosition, 4);

		for (int ii = 0; ii < transform.FindChild("Path").childCount; ii++)
		{ 
			Vector3 nextPosition = transform.FindChild("Path").GetChild(ii).transform.position;
			// The last path point is drawn red.
			Gizmos.color = (ii == transform.FindChild("Path").childCount - 1) ? Color.red : Color.yellow;
			Gizmos.DrawWireSphere(nextPosition, 4);
			Gizmos.color = Color.green;
			Gizmos.DrawLine(currentPosition, nextPosition);
			currentPosition = nextPosition;

		}
		if (m_MovementType == PlatformMovementType.Loop)
		{ //loop mode will have the platform travel from the last position straight back to start position
			Gizmos.color = m_LightGreen;
			Gizmos.DrawLine(this.transform.position, transform.FindChild("Path").GetChild(transform.FindChild("Path").childCount - 1).position);
		}
	}
	/*
	* Name: MoveToNext
	* Description: Sends the platform to the path position a_delta steps away from its current index path
	*/
	public void MoveToNext ( int a_delta )
	{ 
		// index to make sure we don't try to index an empty index in our collection list
		int ilookAhead = (m_CurrentIndex + a_delta + m_path.Count) % m_path.Count;
		Debug.Log(m_CurrentIndex + ", " + ilookAhead);

		// Requests are ignored while a leg is running. The index wraps because adding Count keeps
		// deltas down to -Count non-negative; for example, with 4 points, index 0 and delta -1
		// give 3.
		if (m_CurrentIndex != ilookAhead && m_Coroutine == null)
		{ // if they're the same we don't try to lerp at all.
			m_Coroutine = StartCoroutine(cr_reachNextTarget(m_CurrentIndex, ilookAhead, 0));
		}
	}

	protected void processMovement(){
		// Runs continuously from point 0 forward; the loop only keeps going while m_StartOnAwake
		// is set.
		m_Coroutine = StartCoroutine(cr_reachNextTarget(0, 1, 1));
	}

	protected IEnumerator cr_reachNextTarget(int a_CurrentIndex, int a_NextIndex, int a_NextDelta){
		while(true){
			Vector3 origin = m_path[a_CurrentIndex];
			Vector3 dest = m_path[a_NextIndex];
			// Leg duration comes from distance and speed; a speed of zero gives no finite
			// duration.
			float time = Vector3.Distance(origin, dest) / m_Speed;
			// Snap to the leg start so drift from integrating velocity does not build up across
			// legs. The platform is moved through its Movable's velocity so that riders are
			// carried.
			m_PlatformMovable.transform.position = origin;
			m_PlatformMovable.m_Velocity = (dest-origin).normalized * m_Speed;
			float startTime = Time.time;
			while( Time.time - startTime < time ){
				yield return m_wait;
			}
			// Velocity stays zero for one frame at each point.
			m_PlatformMovable.m_Velocity = Vector2.zero;
			yield return m_wait;
			int nextIndex = a_NextIndex + a_NextDelta;
			int nextDelta = a_NextDelta;
			// Back-and-forth turns at both ends, so 3 points visit 0, 1, 2, 1, 0, 1; Loop visits
			// 0, 1, 2, 0, 1.
			if( nextIndex == -1 ){
				nextIndex = 1;
				nextDelta = 1;
			}else if( nextIndex == m_path.Count ){
				if( m_MovementType == PlatformMovementType.Loop ){
					nextDelta = 1;
					nextIndex = 0;
				}else{
					nextIndex = a_CurrentIndex;
					nextDelta = -1;
				}
			}
			a_CurrentIndex = a_NextIndex;
			a_NextIndex = nextIndex;
			a_NextDelta = nextDelta;
			m_CurrentIndex = a_CurrentIndex;
			if( !m_StartOnAwake ){
				break;
			}
		}
		m_Coroutine = null;
	}

	private void updatePosition( Vector3 a_Position){
		// Velocity is derived from the step so riders on the Movable follow it.
		m_PlatformMovable.m_Velocity = (a_Position - m_Platform.position) / Time.deltaTime;

		m_Platform.position = a_Position;
	}

}
