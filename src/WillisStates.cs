/*
 * Enumerates three states, OFF, STUCK and PUSHING, with OFF as the default value.
 */
using UnityEngine;


[System.Serializable]
public enum WillisStates{
	OFF, STUCK, PUSHING
}
