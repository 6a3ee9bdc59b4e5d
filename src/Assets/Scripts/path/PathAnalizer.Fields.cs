/*
 * Declares the tuning values and working buffers of the PathAnalizer partial class. Public
 * weights, multipliers and search settings appear in the Unity Inspector with the defaults shown,
 * alongside two direction colours, private cursors, and fixed-size point and target buffers.
 */
using System;

#pragma warning disable 649
#pragma warning disable 114

using UnityEngine;
using UnityEngine.UI;
using System.IO.Compression;

using System.Security.Cryptography;
using TMPro;
using UnityEngine.SceneManagement;

using Random = System.Random;


#region Typedefs

#endregion

public partial class PathAnalizer : MonoBehaviour
{
    public int blocker_id = 200000;
    public int calculateEndPoint = 100;
    public int stationTypeToFind = -1;
    public int stationNumberToSkip = 1;
    public int trainDirection = 1;
    public int notGoDirection = -1;
    public byte electricityTypeForCheck = 1;
    public float indirectWayWeightMultiplier = 2;
    public float indirectTrainMovementMultiplier = 2;
    public float pathChangeWeightMultiplier = 1.5f;
    public float fromDirectToIncdirectChangeWeightMultiplier = 5;
    public float notGoHereMult = 1E+5f;
    public float train_lenght_for_test = 100;

    private Color direction_forward_color = new Color(0f, 0.8352941f, 1f);
    private Color direction_backward_color = new Color(0.7176471f, 0f, 1f);

    public int switch_num = -10;


    int last_station = -1;
    int last_path = -1;

    /// <summary>
    /// Fixed capacity: at most 400 points and 60 queued targets fit, since both arrays are
    /// allocated once with the object.
    /// </summary>
    Vector3[] path_points = new Vector3[400];
    int path_of_target_last_target = 1;

    Targets_Queue[] targets_queue = new Targets_Queue[60];
    /// <summary>
    /// Both target cursors start at -1, below any valid index into targets_queue.
    /// </summary>
    int target_number_cur = -1;
    int target_number_last_added = -1;
}
