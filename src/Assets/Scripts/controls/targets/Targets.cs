/*
 * Plain data for one target: type, station, path, a start and end range with checked copies, time
 * limits, train references, an extra int array and two wagon arrays. Every parameterized
 * constructor chains into the twelve-argument one. Clone builds a copy through the protected copy
 * constructor.
 */
using UnityEngine;

public class Targets
{
    public int type;
    public int station;
    public int path;
    public int direction;
    public float start;
    public float end;
    public float start_checked;
    public float end_checked;
    public GameObject gameobject;
    public string targetString;
    public float completeTime;
    public float timeLimit;
    public float timeLimit2;
    public float timeLimit_fluctuation;
    public int train_id;
    public int wagonForFreetrainReference;
    public bool check_free_part;

    public TrainCollisionMain[] wagons_tc;
    public TrainCollisionMain[] wagons_tc_full;

    public int[] extIntArray;
    public Targets() { }

    /// <summary>
    /// The checked bounds start equal to start and end. train_id and wagonForFreetrainReference
    /// start at -1, and direction stays 0 unless the dir overload is used.
    /// </summary>
    public Targets(int t, int s, int p, float p_start, float p_end, GameObject g, string tS, float ct, float tl, float tl2, float tlf, bool cfp)
    {
        this.type = t;
        this.station = s;
        this.path = p;
        this.start = p_start;
        this.start_checked = p_start;
        this.end = p_end;
        this.end_checked = p_end;
        this.gameobject = g;
        this.targetString = tS;
        this.completeTime = ct;
        this.timeLimit = tl;
        this.timeLimit2 = tl2;
        this.timeLimit_fluctuation = tlf;
        this.train_id = -1;
        this.wagonForFreetrainReference = -1;
        this.check_free_part = cfp;
    }

    public Targets(int t, int s, int p, float p_start, float p_end, GameObject g, string tS, float ct, float tl, float tl2, float tlf, bool cfp, int[] ext)
        : this(t, s, p, p_start, p_end, g, tS, ct, tl, tl2, tlf, cfp)
    {
        this.extIntArray = ext;
    }
    public Targets(int t, int s, int p, float p_start, float p_end, GameObject g, string tS, float ct, float tl, float tl2, float tlf, bool cfp, int dir)
        : this(t, s, p, p_start, p_end, g, tS, ct, tl, tl2, tlf, cfp)
    {
        this.direction = dir;
    }
    /// <summary>
    /// The short form sets completeTime and both time limits to -100, fluctuation to 0, and
    /// check_free_part to false.
    /// </summary>
    public Targets(int t, int s, int p, float p_start, float p_end, GameObject g, string tS)
        : this(t, s, p, p_start, p_end, g, tS, -100f, -100f, -100f, 0f, false)
    {
    }
    /// <summary>
    /// Like the full form but with check_free_part fixed to false.
    /// </summary>
    public Targets(int t, int s, int p, float p_start, float p_end, GameObject g, string tS, float ct, float tl, float tl2, float tlf)
        : this(t, s, p, p_start, p_end, g, tS, ct, tl, tl2, tlf, false)
    {
    }
    

    // Copy-constructor
    protected Targets(Targets another)
    {
        this.type = another.type;
        this.station = another.station;
        this.path = another.path;
        this.start = another.start;
        this.start_checked = another.start_checked;
        this.end = another.end;
        this.end_checked = another.end_checked;
        this.gameobject = another.gameobject;
        this.targetString = another.targetString;
        this.completeTime = another.completeTime;
        this.timeLimit = another.timeLimit;
        this.timeLimit2 = another.timeLimit2;
        this.timeLimit_fluctuation = another.timeLimit_fluctuation;
        this.train_id = another.train_id;
        this.wagonForFreetrainReference = another.wagonForFreetrainReference;
        this.check_free_part = another.check_free_part;
        this.direction = another.direction;
        // The arrays are copied into new arrays holding the same element references, and a null
        // array stays null. gameobject is shared, not copied.
        this.extIntArray = (int[])another.extIntArray?.Clone();
        this.wagons_tc = (TrainCollisionMain[])another.wagons_tc?.Clone();
        this.wagons_tc_full = (TrainCollisionMain[])another.wagons_tc_full?.Clone();
    }

    public Targets Clone()
    {
        return new Targets(this);
    }


}
