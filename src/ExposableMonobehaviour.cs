/*
 * Declares an empty MonoBehaviour base and a marker attribute allowed only on properties.
 */
using UnityEngine;
using System;

public class ExposableMonobehaviour : MonoBehaviour {
}

[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute {
}
