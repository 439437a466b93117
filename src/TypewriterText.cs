/*
 * Reveals the content of a UI Text one character at a time. A coroutine rewrites the text each
 * step with the shown prefix followed by the remainder wrapped in a colour tag whose alpha is
 * zero. LaunchEffect starts or restarts a run, Skip jumps to the full text, and OnStart and OnStop
 * fire around each run.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TypewriterText : MonoBehaviour {

    public delegate void TypeWriterEvent();
    public TypeWriterEvent OnStart;
    public TypeWriterEvent OnStop;

    /// <summary>
    /// The hidden remainder stays in the string, so it is still laid out and only drawn with this
    /// colour.
    /// </summary>
    public static readonly string COLOR_START = "<color=#00000000>";
    public static readonly string COLOR_END = "</color>";
    public static readonly float RATE = 0.02f;

    private Text m_text;
    private Coroutine m_coroutine;
    private WaitForSeconds m_wait;
    private string m_stringText;
    private bool m_playing;

    private void Awake() {
        m_text = GetComponent<Text>();
    }

    /// <summary>
    /// Only the coroutine is halted. m_playing stays true, and LaunchEffect(int) relies on that to
    /// keep using the cached full text.
    /// </summary>
    public void Stop() {
        if (m_coroutine != null) {
            StopCoroutine(m_coroutine);
            m_coroutine = null;
        }
    }

    public void LaunchEffect(string a_Text, int startLength = 0) {
        Stop();
        m_text.text = a_Text;
        // The per-character delay is fixed when a run launches, so later changes to Time.timeScale
        // do not affect a run in progress.
        m_wait = new WaitForSeconds(RATE * Time.timeScale);
        m_stringText = m_text.text;
        m_coroutine = StartCoroutine(cr_play(startLength));
    }

    public void LaunchEffect(int startLength = 0) {
        Stop();
        m_wait = new WaitForSeconds(RATE * Time.timeScale);
        // While an effect plays or was stopped, the Text holds the partial text; the full text is
        // the cached one.
        if (!m_playing) {
            m_stringText = m_text.text;
        }
        m_coroutine = StartCoroutine(cr_play(startLength));
    }

    private IEnumerator cr_play(int startLength) {
        m_playing = true;
        if (OnStart != null) {
            OnStart();
        }
        UpdateText(string.Empty);
        int length = startLength;
        // Trace for "abc" with startLength 0: it shows "a" with "bc" hidden, then "ab" with "c"
        // hidden. The loop then stops at length 2, and finalize writes "abc". For text of one
        // character or less, the loop never runs.
        while (length + 1 < m_stringText.Length) {
            length++;
            StringBuilder buffer = new StringBuilder();
            buffer.Append(m_stringText.Substring(0, length)).Append(COLOR_START).Append(m_stringText.Substring(length, m_stringText.Length - length)).Append(COLOR_END);
            UpdateText(buffer.ToString());
            yield return m_wait;
        }
        finalize();
    }

    private void finalize() {
        UpdateText(m_stringText);
        m_playing = false;
        if (OnStop != null) {
            OnStop();
        }
    }

    /// <summary>
    /// Shows the full text and raises OnStop, even when no run was active.
    /// </summary>
    public void Skip() {
        Stop();
        finalize();
    }

    public bool IsPlaying() {
        return m_playing;
    }

    public void UpdateText(string a_value) {
        m_text.text = a_value;
    }
}
