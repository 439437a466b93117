/*
 * Defines three control types, A, B and C; A is the default value.
 */
using UnityEngine;

public enum ControlType{
	A,B,C
}
