/*
 * Loads a level's road graph in Awake (also in edit mode) from a colon-separated text resource.
 * The resource holds, per point, a position, a block id, previous and next neighbours with
 * distances, and a respawn blacklist flag, followed by block links and respawn points;
 * CarGenerator.Generate is called once they are read. blocks records the occupancy of each block,
 * -1 free and 9999 after occupy, and only occupied blocks are saved. Path steps follow next_point
 * when increment is 1 and prev_point otherwise.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using UnityEngine;

[ExecuteInEditMode]
public class RoadPaths : MonoBehaviour {

    //Singleton
    public static RoadPaths RP;

    public Vector3[] points;
    private int[] prev_point;
    private int[] next_point;
    private float[] prev_point_distance;
    private float[] next_point_distance;
    /// <summary>
    /// A value of -1 is what init_block_point walks until.
    /// </summary>
    public int[] points_block;
    private int[] blocks;
    public bool[] respawnblacklistpoint;
    private int[] prev_block;
    private int[] next_block;
    public bool[] respawnpoint;
    public int[] respawnpoints;

    /// <summary>
    /// Resets every block to free first, so blocks missing from the saved map load as free.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i] = -1;
        }
        foreach (KeyValuePair<int, int> item in data.RP_blocks)
        {
            blocks[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// Adds only non-free blocks, keyed by block index.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        for (int b = 0; b < blocks.Length; b++)
        {
            if (blocks[b] != -1)
            {
                data.RP_blocks.Add(b, blocks[b]);
            }
        }
    }

    void OnDestroy()
    {
        if(RP == this) RP = null;
    }

    void Awake()
    {
        if (RP != null)
        {
            Destroy(RP);
            RP = this;
        }
        else RP = this;

        //init
        string[] st;
        string fullname = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_roadpaths";
        
        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + fullname).text));
        StreamReader file = new StreamReader(stream);
        string s = file.ReadLine();
        // The first line is the point count and sizes every per-point array.
        points = new Vector3[int.Parse(s)];
        prev_point = new int[int.Parse(s)];
        next_point = new int[int.Parse(s)];
        prev_point_distance = new float[int.Parse(s)];
        next_point_distance = new float[int.Parse(s)];
        points_block = new int[int.Parse(s)];
        respawnblacklistpoint = new bool[int.Parse(s)];
        respawnpoint = new bool[int.Parse(s)];

        char[] a = ":".ToCharArray();

        for (int i = 0; i < points.Length; i++)
        {
            s = file.ReadLine();
            st = s.Split(a);
            // Field 0 is skipped and fields 1–3 are x, y and z; the remaining fields follow in
            // fixed order.
            points[i].Set(float.Parse(st[1], CultureInfo.InvariantCulture), float.Parse(st[2], CultureInfo.InvariantCulture), float.Parse(st[3], CultureInfo.InvariantCulture));
            points_block[i] = int.Parse(st[4]);
            prev_point[i] = int.Parse(st[5]);
            next_point[i] = int.Parse(st[6]);
            prev_point_distance[i] = float.Parse(st[7], CultureInfo.InvariantCulture);
            next_point_distance[i] = float.Parse(st[8], CultureInfo.InvariantCulture);
            respawnblacklistpoint[i] = int.Parse(st[9]) == 1 ? true : false;
        }

        s = file.ReadLine();
        st = s.Split(a);
        // The block count is the number of fields on the previous-block line; the next-block line
        // is read with the same count.
        blocks = new int[st.Length];
        prev_block = new int[st.Length];
        next_block = new int[st.Length];

        for (int i = 0; i < st.Length; i++)
        {
            prev_block[i] = int.Parse(st[i]);
        }

        s = file.ReadLine();
        st = s.Split(a);

        for (int i = 0; i < st.Length; i++)
        {
            next_block[i] = int.Parse(st[i]);
        }

        s = file.ReadLine();
        st = s.Split(a);
        respawnpoints = new int[st.Length];
        for (int i = 0; i < st.Length; i++)
        {
            // Each listed index is set in the flag array and also kept in the list.
            respawnpoint[int.Parse(st[i])] = true;
            respawnpoints[i] = int.Parse(st[i]);
        }

        // Called after all arrays are filled, so the generator can use the graph during Awake.
        GetComponent<CarGenerator>().Generate();

    }

    /// <summary>
    /// Any increment other than 1 walks the previous links.
    /// </summary>
    public void get_next_point(int cur, int increment, out int outcur, out float distance)
    {
        if (increment == 1)
        {
            outcur = next_point[cur];
            distance = next_point_distance[cur];
        }
        else
        {
            outcur = prev_point[cur];
            distance = prev_point_distance[cur];
        }
    }

    public void get_next_point(int cur, int increment, out int outcur)
    {
        if (increment == 1)
        {
            outcur = next_point[cur];
        }
        else
        {
            outcur = prev_point[cur];
        }
    }

    /// <summary>
    /// Steps once, walks on while the point belongs to a block (at most about 1000 steps), then
    /// steps once more. Example: A→B(block 3)→C(block 3)→D(-1)→E returns E.
    /// </summary>
    public int init_block_point(int cur, int increment)
    {
        int p_mes = 0;

        get_next_point(cur, increment, out cur);

        while (points_block[cur] != -1)
        {
            get_next_point(cur, increment, out cur);
            p_mes++;
            if (p_mes > 1000) break;
        }

        get_next_point(cur, increment, out cur);

        return cur;
    }

    public int init_block_point(int cur, int increment, out int next_semaphore)
    {
        int p_mes = 0;

        get_next_point(cur, increment, out cur);

        while (points_block[cur] != -1)
        {
            get_next_point(cur, increment, out cur);
            p_mes++;
            if (p_mes > 1000) break;
        }

        // The first point past the block whose id is -1 (D in the example above).
        next_semaphore = cur;

        get_next_point(cur, increment, out cur);

        return cur;
    }

    public bool checkoccupation(int cur)
    {
        // Occupied when the value is above -1, which covers the 9999 set by occupy.
        if (blocks[points_block[cur]] > -1) return true;
        else return false;
    }

    public void occupy(int block)
    {
        blocks[block] = 9999;
    }

    public void deoccupy(int block)
    {
        blocks[block] = -1;
    }

    public void restart()
    {
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i] = -1;
        }
    }

    void Start()
    {
        restart();
    }

    /// <summary>
    /// Steps one point, then reads that point's block's linked block in the walking direction.
    /// </summary>
    public int find_next_block_point(int cur, int increment)
    {
        get_next_point(cur, increment, out cur);

        if (increment == 1) return next_block[points_block[cur]];
        else return prev_block[points_block[cur]];
    }
    // Update is called once per frame
    void Update () {
		
	}
}
