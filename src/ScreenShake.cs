using UnityEngine;
using System.Collections;

/// <summary>
/// Shakes its transform, the camera's, and puts it back where it was.
/// </summary>
public class ScreenShake : MonoBehaviour {
    public static readonly float SHAKE_INTENSITY = 2.0f;
    public static readonly float TIME_SHAKE = 0.2f;
    public static readonly float TIME_FADE = 0.3f;

    private Coroutine m_coroutine;
    private Vector3 m_origin;

    /// <summary>
    /// Packs a shake as x intensity, y shake time and z fade time, in seconds.
    /// </summary>
    public static Vector3 BuildVector(float a_Intensity, float a_ShakeTime, float a_FadeTime) {
        return new Vector3(a_Intensity, a_ShakeTime, a_FadeTime);
    }

    /// <summary>
    /// Moves the transform by up to the intensity for the shake time, then by less and less over
    /// the fade time. A shake started during another replaces it from the same origin.
    /// </summary>
    public void Shake(Vector3 a_Shake) {
        if (m_coroutine == null) {
            m_origin = transform.localPosition;
        } else {
            StopCoroutine(m_coroutine);
        }
        m_coroutine = StartCoroutine(cr_shake(a_Shake));
    }

    private IEnumerator cr_shake(Vector3 a_Shake) {
        for (float l_elapsed = 0; l_elapsed < a_Shake.y + a_Shake.z; l_elapsed += Time.deltaTime) {
            float l_fade = l_elapsed < a_Shake.y ? 1 : 1 - (l_elapsed - a_Shake.y) / a_Shake.z;
            transform.localPosition = m_origin + (Vector3)Random.insideUnitCircle * a_Shake.x * l_fade;
            yield return null;
        }
        transform.localPosition = m_origin;
        m_coroutine = null;
    }
}
