/*
 * Declares three path setting enums: endpoint handling, orientation by node or tangent, and
 * wrapping.
 */
using UnityEngine;

public enum EndPointsMode { AUTO, AUTOCLOSED, EXPLICIT };
public enum OrientationMode { NODE, TANGENT };
public enum WrapMode { ONCE, LOOP };
