/*
 * Each LateUpdate optionally restores the starting local offset, then rounds world x and y to
 * whole units, so the object never rests between them.
 */
using UnityEngine;
using UnityEngine.UI;

public class PixelPerfect : MonoBehaviour {

	public bool m_CorrectPosition = true;
	Vector3 m_defaultLocalPos;

	private void Awake(){
		m_defaultLocalPos = transform.localPosition;
	}

	private void LateUpdate(){
		if( m_CorrectPosition ){
			transform.localPosition = m_defaultLocalPos;
		}
		Vector3 position = transform.position;
		position.x = Mathf.Round(position.x);
		position.y = Mathf.Round(position.y);
		transform.position = position;
	}
}
