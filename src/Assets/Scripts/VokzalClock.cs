/*
 * Sets the hour and minute hands of every child clock to the system time. Awake caches each
 * child's chas and minuta transforms. UpdateTime runs on enable and then every 1000 frames, so the
 * hands move in jumps.
 */
using UnityEngine;

public class VokzalClock : MonoBehaviour
{
    Transform[] chas;
    Transform[] minuta;

    float curMinutes;
    float curHours;

    Vector3 vec = Vector3.zero;
    Quaternion quat;

    int counter;

    void Awake()
    {
        chas = new Transform[transform.childCount];
        minuta = new Transform[transform.childCount];

        for (int i = 0; i < transform.childCount; i++)
        {
            chas[i] = transform.GetChild(i).Find("chas").transform;
            minuta[i] = transform.GetChild(i).Find("minuta").transform;
        }
    }

    void UpdateTime()
    {
        // Both values are negated, so the hands rotate in the negative z direction.
        curHours = -System.DateTime.Now.Hour;
        curMinutes = -System.DateTime.Now.Minute;

        // Hours get 30 degrees each plus 0.5 per minute, and minutes get 6 degrees each. Example:
        // at 3:20 the hour hand is -3*30 + -20*0.5 = -100 and the minute hand is -120. C# % keeps
        // the sign, so -15 % 12 is -3.
        curHours = (curHours % 12) * 30 + curMinutes * 0.5f;
        curMinutes = curMinutes * 6; 

        for (int i = 0; i < transform.childCount; i++)
        {
            vec.z = curHours;
            quat.eulerAngles = vec;
            chas[i].localRotation = quat;
            vec.z = curMinutes;
            quat.eulerAngles = vec;
            minuta[i].localRotation = quat;
        }
    }

    private void OnEnable()
    {
        UpdateTime();
    }

    // Update is called once per frame
    void Update()
    {
        counter++;
        // Resetting counter keeps it small, and the first refresh after enable comes on frame
        // 1000.
        if (counter % 1000 == 0)
        {
            UpdateTime();

            counter = 0;
        }
    }
}
