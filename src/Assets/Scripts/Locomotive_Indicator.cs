/*
 * Shows a marker that moves between wagons of the controlled train. Show resets and activates it.
 * Update follows the chosen wagon's transform, moves on whenever ctrl.timer times six crosses an
 * integer, and on such a step hides itself once more than 5 seconds have passed.
 */
using UnityEngine;

public class Locomotive_Indicator : MonoBehaviour {

    public float anim_time;
    public float last_timer_save;
    private controls ctrl;
    private int wagon_cur;

    public void Set_Locomotive_to_Display()
    {
        // Walks backward with wrap-around from the wagon before the current one until a wagon's
        // wagon_tc entry has mt_this_train equal to ctrl.train, stopping after a full lap. With 4
        // wagons and a start at 0, it checks wagons 3, 2 and 1, and otherwise ends on 0.
        int last_saved_wagon = wagon_cur--;
        if (wagon_cur < 0) wagon_cur = ctrl.train.Real_wagon_count-1;

        while(ctrl.train.wagon_tc[wagon_cur].mt_this_train != ctrl.train)
        {

            wagon_cur--;
            if (wagon_cur < 0)  wagon_cur = ctrl.train.Real_wagon_count-1; 
            if (last_saved_wagon == wagon_cur) break;
        }
    }

    public void Show()
    {
        anim_time = 0;
        wagon_cur = 0;
        Set_Locomotive_to_Display();
        gameObject.SetActive(true);
    }

    void Awake () {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
    }
	
	void Update () {
        transform.position = ctrl.train.wagon[wagon_cur].position;
        transform.rotation = ctrl.train.wagon[wagon_cur].rotation;

        anim_time += Time.deltaTime;
        if ((int)(ctrl.timer * 6) != last_timer_save)
        {
            Set_Locomotive_to_Display();
            last_timer_save = (int)(ctrl.timer * 6);
            if (anim_time > 5) gameObject.SetActive(false);
        }
    }
}
