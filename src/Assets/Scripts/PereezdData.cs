/*
 * Serializable record of three flags and two rotations, without methods.
 */
using UnityEngine;

[System.Serializable]
public class PereezdData
{
    public bool closeShlagbaumrunning;
    public bool open;
    public bool trainInside;

    public Quaternion rotation1;
    public Quaternion rotation2;
}
