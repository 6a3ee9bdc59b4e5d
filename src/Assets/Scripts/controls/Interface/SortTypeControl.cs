/*
 * Keeps one static instance and, while the main train is connected and sort type 1 is active,
 * fades the sort-type controller shown by controls according to camera distance and train speed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SortTypeControl : MonoBehaviour
{
    [System.NonSerialized]
    public static SortTypeControl STC;
    private float dist;
    private float opacity;
    private float ctrl_opacity;

    private void OnDestroy()
    {
        if (STC == this)
        {
            STC = null;
        }
    }
    void Awake()
    {
        // A newer instance destroys the previous component and takes over the static slot.
        if (STC != null)
        {
            Destroy(STC);
            STC = this;
        }
        else
        {
            STC = this;
        }
    }

    void Start()
    {
        controls.CTRL.level_with_sort_type_control = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (ObjectsGenerator.OG.maintrain.connect_status && controls.CTRL.sortType == 1)
        {
            dist = Vector3.Magnitude(controls.CTRL.cameracontrol.curpos - transform.position);
            // The camera term ramps from 0 at distance 900 to 1 at 910. The speed term then pushes
            // it to 1 once speed exceeds the decouple limit by 2. The controller gets 1 minus
            // this, so it is fully visible only when the camera is close and the train slow.
            ctrl_opacity = Mathf.Lerp(0f, 1f, (dist - 900f) * 0.1f);
            ctrl_opacity = Mathf.Lerp(ctrl_opacity, 1f, (controls.CTRL.train.speed - controls.CTRL.decouple_speed_limit) * 0.5f);
            controls.CTRL.set_sort_type_controller_opacity(1f - ctrl_opacity);
        }
        else
        {
            controls.CTRL.set_sort_type_controller_opacity(0f);
        }
    }
}
