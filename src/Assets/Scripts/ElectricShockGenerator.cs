/*
 * Spreads spark prefabs over the path's switch points. Only sparks on electrified points whose
 * electricity type is not 3 are shown. Start builds the sparks once from the path data, and
 * restart moves them to new random points and updates their visibility. Both do nothing in
 * realistic mode, and restart relies on Start having filled the arrays.
 */
using UnityEngine;

public class ElectricShockGenerator : MonoBehaviour {
    public static ElectricShockGenerator instance;
    public GameObject obj;
    private GameObject[] ElectricShocks;
    public int quantity;
    private int switch_points;
    private int step;
    private Vector3[] points;
    private int[] switch_point_number;

    private int rnd_step;
    private float[] electricity;
    private byte[] electricity_type;

    private int point;

    private void OnDestroy()
    {
        if (instance != null)
        {
            instance = null;
        }
    }

    void Start() {
        if (GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value)
        {
            return;
        }
        if (instance == null)
        {
            instance = this;
        }
        else if (instance == this)
        {
            Destroy(gameObject);
        }
        ElectricShocks = new GameObject[quantity];
        points = GameObject.Find("path").GetComponent<PathAnalizer>().points;
        electricity = GameObject.Find("path").GetComponent<PathAnalizer>().electricity;
        electricity_type = GameObject.Find("path").GetComponent<PathAnalizer>().electricity_type;
        switch_point_number = GameObject.Find("path").GetComponent<PathAnalizer>().switch_point_number;
        // Dividing by quantity+1 leaves spare room at the end. Example: 50 switch points and 4
        // sparks give step 10, so spark 3 lands on index 30 to 39. The last index stays in range
        // while the random offset is below 2*step.
        step = switch_point_number.Length / (quantity + 1);
    for (var i = 0; i < quantity; i++)
    {
        // Offset 0..9, because the int Range excludes 10.
        rnd_step = Random.Range(0, 10);
        point = i * step + rnd_step;
        ElectricShocks[i] = (GameObject)Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity);
        ElectricShocks[i].transform.position = points[switch_point_number[point]];
        ElectricShocks[i].name += i.ToString();
            if (electricity[switch_point_number[point]] < 0.5f || electricity_type[switch_point_number[point]] == 3)
            {
                ElectricShocks[i].SetActive(false);
            }
        }
}

public void restart()
{
    if (controls.CTRL.realistic_mode_value)
    {
        return;
    }
    for (var i = 0; i < quantity; i++)
    {

        // Wider offset of 0..29, which needs a step of at least 15 to stay in range.
        rnd_step = Random.Range(0, 30);
        point = i * step + rnd_step;
        ElectricShocks[i].transform.position = points[switch_point_number[point]];
            if (electricity[switch_point_number[point]] < 0.5f || electricity_type[switch_point_number[point]] == 3)
            {
                ElectricShocks[i].SetActive(false);
            }
            else
            {
                // Sparks hidden earlier are switched back on here.
                ElectricShocks[i].SetActive(true);
            }
        }
}
}
