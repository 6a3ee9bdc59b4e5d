/*
 * Loads the menu scene's track layout from the text asset terrain/level_menu_path into parallel
 * per-point arrays and answers neighbour lookups on it. Awake parses the whole file once, and it
 * also runs in the editor because the class executes in edit mode, so the arrays exist only after
 * Awake has run. Every array is indexed by the same point number, which is the order of the point
 * lines in the file.
 */
using System.Globalization;


using System;

#pragma warning disable 649
#pragma warning disable 114

using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.IO.Compression;
using System.Threading;

using System.Security.Cryptography;
using TMPro;
using UnityEngine.SceneManagement;
using System.Text;
using Random = System.Random;


#region Typedefs

#endregion

[ExecuteInEditMode]
public class PathAnalizerForMenu : MonoBehaviour
{
    #region Variables

    [HideInInspector]
    public Vector3[] points;


    [HideInInspector]
    public int[] prev_point;


    [HideInInspector]
    public int[] next_point;


    [HideInInspector]
    public int[] is_switch;


    [HideInInspector]
    public int[] points_path;


    [HideInInspector]
    public int[] points_block;


    [HideInInspector]
    public int[] station_border;


    [HideInInspector]
    public int[][] station_type;


    [HideInInspector]
    public int[][] station_side;


    [HideInInspector]
    public int[][] station_number;


    [HideInInspector]
    public int[][] station_path_number;

    [HideInInspector]
    public float[] electricity;
    [HideInInspector]
    public int[] semaphore;
    public int Start_Point;
    string Level_name;
    #endregion
    #region Basic

    void Awake()
    {
        // Forces en-US number formatting for this thread; the coordinate fields below also pass
        // InvariantCulture, while the integer fields use the thread culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        Level_name = "level_menu";
        string[] strs; 
        string name = Level_name + "_path";
        MemoryStream mymemory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + name).text));
        StreamReader sr = new StreamReader(mymemory);
        // The first line holds the point count N, and each of the N following lines describes one
        // point; N is parsed again for every array so all of them share length N.
        string t = sr.ReadLine();
        points = new Vector3[int.Parse(t)];
        prev_point = new int[int.Parse(t)];
        next_point = new int[int.Parse(t)];
        is_switch = new int[int.Parse(t)];
        points_path = new int[int.Parse(t)];
        points_block = new int[int.Parse(t)];
        this.semaphore = new int[int.Parse(t)];
        electricity = new float[int.Parse(t)];
        station_border = new int[int.Parse(t)];

        station_type = new int[int.Parse(t)][];
        station_side = new int[int.Parse(t)][];
        station_number = new int[int.Parse(t)][];
        station_path_number = new int[int.Parse(t)][];

        char[] delim = { ':' };
        for (int i = 0; i < points.Length; i++)
        {
            t = sr.ReadLine();
            // Fields are colon separated and field 0 is never read: 1-3 are x, y, z, 4-11 the
            // links and flags, and 12-15 are read only on station-border lines, which must
            // therefore have at least 16 fields or indexing throws.
            strs = t.Split(delim);
            points[i].Set(float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture), float.Parse(strs[3], CultureInfo.InvariantCulture));
            prev_point[i] = int.Parse(strs[4]);
            next_point[i] = int.Parse(strs[5]);
            is_switch[i] = int.Parse(strs[6]);
            points_path[i] = int.Parse(strs[7]);
            points_block[i] = int.Parse(strs[8]);
            this.semaphore[i] = int.Parse(strs[9]);
            // Stored as float but parsed with int.Parse, so the file must hold whole numbers here
            // or parsing throws.
            electricity[i] = int.Parse(strs[10]);
            station_border[i] = int.Parse(strs[11]);
            // Any nonzero border value gets one-element station arrays; other points get empty
            // arrays rather than null, so callers can test Length.
            if (station_border[i] != 0)
            {
                station_type[i] = new int[1];
                station_side[i] = new int[1];
                station_number[i] = new int[1];
                station_path_number[i] = new int[1];


                station_type[i][0] = int.Parse(strs[12]);
                station_side[i][0] = int.Parse(strs[13]);
                station_number[i][0] = int.Parse(strs[14]);
                station_path_number[i][0] = int.Parse(strs[15]);
            }
            else
            {
                station_type[i] = new int[0];
                station_side[i] = new int[0];
                station_number[i] = new int[0];
                station_path_number[i] = new int[0];
            }
        }
        mymemory.Dispose();
        sr.Close();
    }
    #endregion

    /// <summary>
    /// Steps one point along the track: increment 1 follows next_point, and any other value,
    /// including 0, follows prev_point. Switch positions are not consulted here.
    /// </summary>
    public int get_next_point(int cur, int increment)
    {
        if (increment == 1)
        {
            return next_point[cur];
        }
        else
        {
            return prev_point[cur];
        }
    }
    /// <summary>
    /// Mirror of get_next_point: increment 1 returns the previous point and any other value the
    /// next one, so get_prev_point(get_next_point(c, d), d) returns c when the two links are
    /// mutual.
    /// </summary>
    public int get_prev_point(int cur, int increment)
    {
        if (increment == 1)
        {
            return prev_point[cur];
        }
        else
        {
            return next_point[cur];
        }
    }


    

	void Update () 
    {
    }

}
