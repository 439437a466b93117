/*
 * Moves an object by its velocity each frame and drags every Movable registered as a rider by the
 * same amount. Collision checks run in Update and the move in LateUpdate, both skipped while
 * m_Kinematic is set, so collision checks across objects see positions from before this frame's
 * moves.
 */
using UnityEngine;
using System.Collections.Generic;

public class Movable : MonoBehaviour {

	public Vector2 m_Velocity;

	List<Movable> m_onTop;

	[HideInInspector]
	public bool m_Kinematic;

	public virtual void Update(){
		if( !m_Kinematic ){
			checkCollisions();
		}
	}

	protected virtual void checkCollisions(){

	}

	public virtual void LateUpdate(){
		if( !m_Kinematic ){
			processMovement();
		}
	}

	protected virtual void limitVelocity(){
		m_Velocity.x = Mathf.Clamp(m_Velocity.x, -PhysicsConstants.MAX_X_VELOCITY, PhysicsConstants.MAX_X_VELOCITY);
		m_Velocity.y = Mathf.Clamp(m_Velocity.y, -PhysicsConstants.MAX_Y_VELOCITY_DSC, PhysicsConstants.MAX_Y_VELOCITY_ASC);
	}

	protected virtual void processMovement(){
		limitVelocity();
		Vector2 delta = m_Velocity * Time.deltaTime;
		transform.localPosition += (Vector3)delta;
		// Riders get the same clamped delta as the carrier, so they keep their offset to it.
		foreach( Movable m in m_onTop ){
			m.transform.localPosition += (Vector3)delta;
		}
	}

	/// <summary>
	/// Overrides must call this, as MovableController does, or the rider list stays null.
	/// </summary>
	public virtual void Awake(){
		m_onTop = new List<Movable>();
	}

	public void AddOnTop( Movable a_Movable ){
		if( m_onTop.IndexOf(a_Movable) == -1 ){
			m_onTop.Add(a_Movable);
		}
	}

	public void RemoveOnTop( Movable a_Movable ){
		if( m_onTop.IndexOf(a_Movable) != -1 ){
			m_onTop.Remove(a_Movable);
		}
	}

	public virtual void ResetVelocity(){
		m_Velocity = Vector2.zero;
	}
}
