/*
 * Lists two scene states, INTRO and GAME; INTRO is the zero default.
 */
using UnityEngine;

public enum SceneState{
	INTRO,
	GAME
}
