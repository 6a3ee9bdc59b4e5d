using System;
using UnityEngine;

/// <summary>
/// Needed for Unity to serialize instances held in arrays or fields of other objects.
/// </summary>
[System.Serializable] //если убрать структуру будет неправильно работать
public class SnowdriftsData
{
    public bool enabled;
    public bool[] vertexCleaned;
    public Vector3 position;
    public Quaternion rotation;
    public float opacity;
}
