/*
 * Fades a material's _Opacity toward a target that grows with the main train's distance from pos,
 * so the object turns more transparent as the train comes near. Start caches the generator, the
 * material and the shader property ID. Update picks the distance source and eases the opacity each
 * frame.
 */
using UnityEngine;

public class TransparentObjectOpacity : MonoBehaviour
{

    ObjectsGenerator objgen;
    Material mat;
    int opacityID;
    public float min_opacity = 0.25f;
    public Vector3 pos;
    float dist;
    float opacity;
    float ctrl_opacity;
    bool control_rotation_switch_opacity;
    public float size;

    // Start is called before the first frame update
    void Start()
    {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        // Reading .material gives this renderer its own material instance, so the opacity change
        // affects only this object.
        mat = GetComponentInChildren<Renderer>().material;
        opacityID = Shader.PropertyToID("_Opacity");

        if (name == "depo_v2_mat3_trans")
        {
            control_rotation_switch_opacity = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (objgen.maintrain.train_collided)
        {
            // After a collision, the distance is measured from the camera control's saved
            // first-wagon position instead of the live wagon.
            dist = Vector3.Magnitude(controls.CTRL.cameracontrol.train_first_wagon_pos_save - pos);
        }
        else
        {
            dist = Vector3.Magnitude(objgen.maintrain.wagon[0].position - pos);
        }

        // The target is the distance beyond size, scaled by 0.01, plus min_opacity, clamped to
        // 0..1. Example: dist 60, size 10 and min 0.25 give 0.75, and from dist 85 upward the
        // target is 1. Lerping by deltaTime approaches it gradually, and opacity starts at 0.
        opacity = Mathf.Lerp(opacity, Mathf.Clamp01 (Mathf.Clamp(dist - size, 0, 10000) * 0.01f + min_opacity), Time.deltaTime);

        mat.SetFloat(opacityID, opacity);
    }
}
