/*
 * Places a tinted marker behind the wagon at the train's disconnect index and fades it as speed
 * rises past the decouple limit. It hides the marker after a collision. Train state comes each
 * frame from the controls component on the Interface Camera.
 */
using UnityEngine;

public class Disconnect_Indicator : MonoBehaviour
{
    controls ctrl;
    Renderer rend;
    int color_id;

    Vector3 shift_pos = new Vector3(0, 0, 0);
    float max_alpha = 100f / 255f;
    Color color = new Color(255f / 255f, 90f / 255f, 0 / 255f, 255f / 255f);

    // Start is called before the first frame update
    void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        rend = this.GetComponentInChildren<Renderer>();
        color_id = Shader.PropertyToID("_TintColor");
        // Starts transparent so nothing shows before Update runs.
        color.a = 0;
        rend.sharedMaterial.SetColor(color_id, color);
    }

    // Update is called once per frame
    void Update()
    {
        if (!ctrl.train.train_collided)
        {
            // Puts the marker 0.2 units past the wagon's first_axis along local negative z.
            shift_pos.z = -ctrl.train.wagon_tc[ctrl.train.disconnect_index].first_axis - 0.2f;
            this.transform.position = ctrl.train.wagon[ctrl.train.disconnect_index].transform.TransformPoint(shift_pos);
            this.transform.LookAt(ctrl.train.wagon[ctrl.train.disconnect_index].transform.position);

            // Lerp clamps t to 0..1. At or below the limit the marker shows at full scaled alpha,
            // 1 unit above it at half, and from 2 units above it not at all.
            color.a = Mathf.Lerp(max_alpha * ctrl.top_interface.alpha, 0, (ctrl.train.speed - (ctrl.decouple_speed_limit)) * 0.5f);
            rend.sharedMaterial.SetColor(color_id, color);
        }
        else
        {
            color.a = 0;
            rend.sharedMaterial.SetColor(color_id, color);
        }
    }
}
