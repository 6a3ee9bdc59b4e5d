/*
 * Brakers along the sorting yard: the first instance becomes the shared BR and parses the brakers
 * text asset into per-switch tables, and every instance looks up its own nearpoint in them at
 * Start. When a wagon enters the trigger, the braker picks a line type from the wagon's type or
 * user type and flips its controlled switch through PathAnalizer if that type changed. A braking
 * braker also slows the train as its last wagon passes. A main braker, one whose switch row has no
 * 2, hides its renderer and computes the shared target and look-at positions.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Globalization;

public class braker : MonoBehaviour
{
    public static braker BR;

    public bool controls_switch;
    public int nearpoint;
    public int[] nearpoints;
    public int[] control_switch;
    public int[] hierarhy; //макс. лимит скорости. 0 для специальных мест в депо таких как заворотные тормоза и тд.
    public byte[][] switch_by_line_table;
    public float[] speed_limits;
    public float speed_limit;
    public int nearpointIndex;

    public bool brakes = true;
    public byte[] types;
    public int[] path_by_type;
    public byte[] type_by_path;
    public int station;

    public byte last_type = 255;
    public Vector3 pos_for_target;
    public Vector3 pos_for_lookat;
    public int point_for_target;

    
    TrainCollisionMain tc;




    delegate void delegate_set_all_last_types();
    delegate_set_all_last_types set_all_last_types;

    private void OnDestroy()
    {
        if (ReferenceEquals(BR, this))
            BR = null;
    }
    void Awake()
    {

        // Later instances skip parsing and read the tables through BR.
        if (BR != null)
        {
            return;
        }
        BR = this;




        string[] sStr;

        // Layout: a count line n, n colon-separated switch lines, a types line, a
        // station-and-paths line, then a speed-limits line.
        MemoryStream sMemStream = new MemoryStream(Encoding.UTF8.GetBytes(controls.CTRL.brakersTextAsset.text));
        StreamReader sReader = new StreamReader(sMemStream);


       
        int n = int.Parse(sReader.ReadLine());
        nearpoints = new int[n];
        control_switch = new int[n];
        hierarhy = new int[n];
        switch_by_line_table = new byte[n][];

        for (int i = 0; i < n; i++)
        {
            sStr = sReader.ReadLine().Split(':');
            nearpoints[i] = int.Parse(sStr[0]);
            control_switch[i] = int.Parse(sStr[1]);
            hierarhy[i] = int.Parse(sStr[2]);
            // The fields after the first three form this switch's per-type state row;
            // "12:5:1:0:1:2" gives nearpoint 12, switch 5, level 1 and row {0,1,2}.
            switch_by_line_table[i] = new byte[sStr.Length - 3];
            for (int j = 0; j < sStr.Length - 3; j++)
            {
                switch_by_line_table[i][j] = byte.Parse(sStr[3 + j]);
            }
        }

        sStr = sReader.ReadLine().Split(':');
        types = new byte[sStr.Length];

        for (int i = 0; i < sStr.Length; i++)
        {
            types[i] = byte.Parse(sStr[i]);
        }


        // The first field is the station; the rest are path numbers, one per type.
        sStr = sReader.ReadLine().Split(':');
        station = int.Parse(sStr[0]);
        path_by_type = new int[sStr.Length - 1];
        type_by_path = new byte[sStr.Length - 1];
        //get min
        int mintypeval = int.MaxValue;
        for (int i = 1; i < sStr.Length; i++)
        {
            path_by_type[i - 1] = int.Parse(sStr[i]);
            if (path_by_type[i-1] < mintypeval)
                mintypeval = path_by_type[i - 1];
        }
        // Inverts path_by_type offset by its minimum; paths {7,5,6} give min 5 and type_by_path
        // {1,2,0}. The paths must be distinct consecutive numbers for every index to land inside
        // the array.
        for (int i = 0; i < type_by_path.Length; i++)
        {
            type_by_path[path_by_type[i]-mintypeval] = (byte)i;
        }

        sStr = sReader.ReadLine().Split(':');
        speed_limits = new float[sStr.Length];
        for (int i = 0; i < sStr.Length; i++)
        {
            // Invariant culture makes a dot decimal separator parse regardless of system locale.
            speed_limits[i] = float.Parse(sStr[i],CultureInfo.InvariantCulture);
        }


        sMemStream.Dispose();
        sReader.Close();

    }

    // Start is called before the first frame update
    void Start()
    {
        // Lookups go through BR because only the first instance holds the parsed tables.
        nearpointIndex = BR.is_switcher(nearpoint);
        if (nearpointIndex != -1)
        {
            



            controls_switch = true;

            brakes = !BR.is_main_braker(nearpointIndex);

            if (!brakes)
            {
                GetComponentInChildren<Renderer>().enabled = false;

                //looping
                int nextind = nearpoint;
                int direction = -1;
                Vector3 prevPoint = PathAnalizer.PA.points[nearpoint];
                //one step backwards
                PathAnalizer.PA.get_next_point(nextind,direction, out nextind, out direction);
                // Walks backwards while height keeps rising, stopping just past the first point
                // that is not lower than the next one back.
                while (prevPoint.y < PathAnalizer.PA.points[nextind].y)
                {
                    prevPoint = PathAnalizer.PA.points[nextind];
                    PathAnalizer.PA.get_next_point(nextind, direction, out nextind, out direction);

                }

                //one step forward
                direction = 1;
                // Eight steps forward from there give the target point, and the point after it is
                // the look-at point.
                for (int step = 0; step < 8; step++)
                {
                    PathAnalizer.PA.get_next_point(nextind, direction, out nextind, out direction);
                }
                BR.pos_for_target = PathAnalizer.PA.points[nextind];
                BR.point_for_target = nextind;
                //next point
                PathAnalizer.PA.get_next_point(nextind, direction, out nextind, out direction);
                BR.pos_for_lookat = PathAnalizer.PA.points[nextind];
            }
        }
        else
        {
            controls_switch = false;
            brakes = true;
        }
        // An index of -1, meaning no listed switch, gets the last speed limit.
        speed_limit = BR.get_speed_limit(nearpointIndex);//по умолчанию самый высокий уровень

        // Every instance registers here, so restart on any braker resets last_type on all of them.
        BR.set_all_last_types += new delegate_set_all_last_types(set_last_type);        

    }

    public void restart()
    {
        set_all_last_types();
    }

    public void set_last_type()
    {
        // 255 matches no line type, so the next wagon always re-applies the switch.
        last_type = 255;
    }

    public int get_station_path_by_type(byte type,byte userType, int sortType)
    {
        // sortType 0 maps the wagon type through types; otherwise the user type goes through
        // type_by_path and the type argument is ignored.
        if (sortType == 0) {
            type = types[type];   
        }
        else {          
            type = type_by_path[userType];
        }
        return path_by_type[type];
    }

    public void switch_switch_by_type(int index, byte type)
    {
        // State 2 leaves the switch as it is.
        if (switch_by_line_table[index][type] != 2)//брейкер не воздействует на 2 только с одной стороны которого нельзя выбирать destination
            PathAnalizer.PA.switch_switch_to_state(control_switch[index], switch_by_line_table[index][type], -1);
    }
    /// <summary>
    /// main-if index is not in switchbycolor-table
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool is_main_braker(int index)
    {
        // Reads types.Length entries of the row, so every row must be at least that long.
        for (int type = 0; type < types.Length; type++)
        {
            if (switch_by_line_table[index][type] == 2)
                return false;
        }
        return true;
    }

    public float get_speed_limit(int index)
    {
        // hierarhy selects the speed level for a listed switch.
        if (index != -1)
            return speed_limits[hierarhy[index]];
        else
            return speed_limits[speed_limits.Length-1];
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("wagon"))
        {
            tc = other.GetComponent<TrainCollisionMain>();

            // Default used when collision_type is neither 0 nor 1.
            byte type = 0b000_0111;
            if (tc.collision_type == 0)
            {
                // Making type equal last_type means collision type 0 never flips the switch; it
                // only reaches the reset below, so the next wagon re-applies its type.
                type = last_type;
            }
            if (tc.collision_type == 1)
            {
                if (!brakes)
                {
                    controls.CTRL.Start_Check_Not_Fully_Complete_Sorting_Targets();
                }


                if (controls.CTRL.sortType != 0)
                {
                    // The type comes from the first wagon of the train tc.ftcur.
                    type = BR.type_by_path[tc.ftcur.wagon_tc[0].userType];
                }
                else
                {
                    type = BR.types[tc.ftcur.wagon_tc[0].type];
                }

               // Braking is triggered once, when the collider of the last wagon enters.
               if (brakes && (tc.index == tc.ftcur.Real_wagon_count - 1))
                 {
                     tc.ftcur.brake_on_braker_run(speed_limit, transform.position);
                 }
            }

            // The switch is thrown only when the type differs from the last one applied, so
            // consecutive wagons of the same type don't re-switch it.
            if (type != last_type && controls_switch)
            {
                BR.switch_switch_by_type(nearpointIndex, type);
                last_type = type;
            }
            else if (tc.collision_type == 0)
            {//обработано || < 2-is not main braker
                last_type = 255;
            }
        }
    }

    public int is_switcher(int point)
    {
        // A linear search returns the first matching row index, or -1 if none matches.
        for (int i = 0; i < nearpoints.Length; i++)
            if (nearpoints[i] == point)
                return i;
        return -1;
    }
    void Update()
    {

    }
}
