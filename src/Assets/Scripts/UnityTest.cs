/*
 * Times two ways of walking the track graph for about a billion steps each. The first run goes
 * through PathAnalizer.get_next_point, and the second through a local copy that uses the same
 * arrays taken from the path object. Both loops run inside Start, so that frame does not finish
 * until they end.
 */
using UnityEngine;

public class UnityTest : MonoBehaviour
{
    public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
    {
        // An increment of 1 follows next_point, and any other increment follows prev_point.
        outcur = increment == 1 ? next_point[cur] : prev_point[cur];
        // A value of -10 in is_switch marks a non-switch point and keeps the direction. Otherwise
        // is_switch[cur] indexes switch_increment, which multiplies the direction. Example:
        // increment 1, is_switch[cur] = 3 and switch_increment[3] = -1 give -1, reversing travel.
        outincrement = increment * (is_switch[cur] != -10 ? switch_increment[is_switch[cur]] : 1);
    }

    int[] prev_point;
    int[] next_point;
    int[] is_switch;
    int[] switch_increment;

    int increment = 1;
    int cur = 1;

    PathAnalizer pathanalizer;

    System.DateTime startTime;

    // Start is called before the first frame update
    void Start()
    {
        // These fields refer to the PathAnalizer's own arrays, not copies.
        prev_point = GameObject.Find("path").GetComponent<PathAnalizer>().prev_point;
        next_point = GameObject.Find("path").GetComponent<PathAnalizer>().next_point;
        is_switch = GameObject.Find("path").GetComponent<PathAnalizer>().is_switch;
        switch_increment = GameObject.Find("path").GetComponent<PathAnalizer>().switch_increment;


        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        startTime = System.DateTime.Now;

        for (int i = 1; i < 1000000000; i++)
        {
            pathanalizer.get_next_point(cur, increment, out cur, out increment);
        }
        // Resetting cur starts the second run from the same point. Increment is not reset, so the
        // second run keeps the direction the first run ended with.
        cur = 1;
        startTime = System.DateTime.Now;

        for (int i = 1; i < 1000000000; i++)
        {
            get_next_point(cur, increment, out cur, out increment);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
