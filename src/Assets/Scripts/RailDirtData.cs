/*
 * Serializable state of one rail-dirt spot: an enabled flag, two positions, a rotation and an
 * opacity.
 */
using System;
using UnityEngine;

[System.Serializable]
public class RailDirtData
{
    public bool enabled;
    public Vector3 posOnPath = Vector3.zero;
    public Vector3 position;
    public Quaternion rotation;
    public float opacity;
}
