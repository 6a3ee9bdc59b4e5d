/*
 * Serializable state of one track-roughness line. It holds per-point arrays of positions, shifted
 * positions, found flags and noise values, together with start and end points, speed-limit and
 * timer values, cluster indices and running flags for two checks.
 */
using System;
using UnityEngine;

[System.Serializable] //если убрать структуру будет неправильно работать
public class TrackRoughnessObjData
{
    public bool line_enabled;
    public int objNum;
    public Vector3[] points;
    public Vector3[] pointsShifted;
    /// <summary>
    /// Nothing in the class ties the lengths of the per-point arrays to each other or to
    /// pointsCountInLine.
    /// </summary>
    public bool[] pointsFound;

    public float[] pointsNoise;

    public int pointStart;
    public int pointEnd;
    public Vector3 posStart;
    public Vector3 posEnd;
    public float sqrDist;
    public Vector3 pos;
    public float distToSetLimit;
    public float timer;
    public int speedLimit;
    public float sqrSpeedLimit;

    public int pointsCountInLine;
    public float roughnessLevel;

    public int cluster;
    public int clusterPoint;

    public bool checkIfFullyFound_running;
    public bool checkAllRoughnessAreLower_running;

    public float lastCheckTime;
    public float lastRoughnessCheckTime;

    public bool fullyFound;
    public bool showOnMap;
    public bool grindStarted;

    public int finderType;

}
