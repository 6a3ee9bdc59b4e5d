/*
 * Shows two child markers on one wagon of the target chosen by Show. Every time ctrl.timer crosses
 * a 0.05 step, it moves to the next wagon in that target's wagons_tc, wrapping at the end. It
 * hides itself when the target index is negative or the target has no wagon list. It also hides
 * when the current wagon is inactive, or after 5 seconds of animation once the cycle returns to
 * wagon 0.
 */
using UnityEngine;

public class Target_wagons_indicator : MonoBehaviour
{
    public float anim_time;
    public float last_timer_save;
    controls ctrl;
    Vector3 offset = new Vector3(0f, 0f, 0f);
    int wagon_cur, target_num;
    Transform trans_1, trans_2;

    public void Set_Wagon_to_Display()
    {
        // Show sets wagon_cur to -1, so the first advance lands on wagon 0.
        wagon_cur++;
        if (target_num >= 0)
        {
            if (ctrl.targets[target_num].wagons_tc != null)
            {
                if (wagon_cur >= ctrl.targets[target_num].wagons_tc.Length)
                    wagon_cur = 0;
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }

        // The second marker is placed at local z = second_axis in the wagon's own frame, so it
        // follows the wagon's rotation.
        offset.z = ctrl.targets[target_num].wagons_tc[wagon_cur].second_axis;

        trans_1.position = ctrl.targets[target_num].wagons_tc[wagon_cur].transform.position;
        trans_1.rotation = ctrl.targets[target_num].wagons_tc[wagon_cur].transform.rotation;

        trans_2.position = ctrl.targets[target_num].wagons_tc[wagon_cur].transform.TransformPoint(offset);
        trans_2.rotation = ctrl.targets[target_num].wagons_tc[wagon_cur].transform.rotation;
    }
    public void Show(int set_target_num)
    {
        gameObject.SetActive(true);
        anim_time = 0;
        wagon_cur = -1;
        target_num = set_target_num;
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        trans_1 = transform.GetChild(0).transform;
        trans_2 = transform.GetChild(1).transform;
    }



    // Update is called once per frame
    void Update()
    {
        if (!ctrl.minimap_enabled)
        {
            // anim_time only advances while the minimap is off.
            anim_time += Time.deltaTime;
        }

        // (int)(timer × 20) changes every 0.05 of timer. For example, timer 1.00 gives 20 and 1.05
        // gives 21, triggering one advance.
        if ((int)(ctrl.timer * 20) != last_timer_save)
        {
            Set_Wagon_to_Display();

            last_timer_save = (int)(ctrl.timer * 20);

            if (!gameObject.activeSelf)
                return;

            // The five-second limit is checked only on the step that wraps back to wagon 0, so a
            // full pass through the wagons completes first.
            if ((anim_time > 5f && wagon_cur == 0) || !ctrl.targets[target_num].wagons_tc[wagon_cur].gameObject.activeInHierarchy)
                gameObject.SetActive(false);
        }
    }
}
