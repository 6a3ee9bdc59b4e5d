/*
 * Holds limits that scale with the maximum wagon count. SetWagonCount derives them from a ratio to
 * 60 wagons, and Start applies 100 after the defaults.
 */
using UnityEngine;

public class DataSettings : MonoBehaviour
{
    public static DataSettings DS;

    public int Max_wagon_count = 60;
    public int points_passed_count = 240;
    public int steps_to_refresh_objects = 30;
    public float freetrain_dist_to_main_for_refresh = 1500000f;
    public float dummy_dist_to_main_for_refresh = 1440000f;

    void Awake()
    {
        if (DS== null) { DS = this; }
    }

    void Start()
    {
        SetWagonCount(100);
    }

    /// <summary>
    /// With k = count / 60, points_passed_count is round(240k) and each distance is its square root
    /// times k, squared again, so it grows as k². Example: 100 wagons gives k ≈ 1.667, 400 points,
    /// and distances near 4166667 and 4000000.
    /// </summary>
    public void SetWagonCount(int wagon_count_to_set)
    {
        if(wagon_count_to_set== 60)
        {
            points_passed_count = 240;
            steps_to_refresh_objects = 30;
            freetrain_dist_to_main_for_refresh = 1500000f;
            dummy_dist_to_main_for_refresh = 1440000f;
        }
        else
        {
            float k = (float)wagon_count_to_set / 60f;
            points_passed_count= (int)Mathf.Round(k* 240f);
            steps_to_refresh_objects = 30;
            freetrain_dist_to_main_for_refresh = Mathf.Pow(Mathf.Sqrt(1500000f) *k, 2);
            dummy_dist_to_main_for_refresh = Mathf.Pow(Mathf.Sqrt(1440000f) *k, 2);
        }
        Max_wagon_count = wagon_count_to_set;
    }
}
