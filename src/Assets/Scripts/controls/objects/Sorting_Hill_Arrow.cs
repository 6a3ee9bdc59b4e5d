/*
 * Places an orange arrow at a point facing a look-at point and slides it toward that point once
 * per second. It fades with an opacity scaled by the interface alpha. Opacity below 0.05 turns off
 * the renderers and this component, which also stops Update. Start caches the material and
 * controls reference, so opacity calls depend on it having run.
 */
using UnityEngine;

public class Sorting_Hill_Arrow : MonoBehaviour
{
    private controls ctrl;
    private Material mat;
    private int colorID;
    private Vector3 pos;
    private Vector3 lookAtPos;
    private Renderer rend;
    private SpriteRenderer spRend;
    private float dist;
    private float opacity = 1;
    private Color color = new Color(1f, 0.5f, 0f, 1f);

	// Use this for initialization
	void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        // Reading .material gives this renderer its own material instance, so tint changes do not
        // affect other arrows.
        mat = GetComponentInChildren<Renderer>().material;
        colorID = Shader.PropertyToID("_TintColor");
        rend = GetComponentInChildren<Renderer>();
        spRend = GetComponentInChildren<SpriteRenderer>();
        Set_Opacity(0f);
    }

    public void Set_Pos(Vector3 posToSet, Vector3 lookAtPosToSet)
    {
        pos = posToSet;
        lookAtPos = lookAtPosToSet;
        transform.position = pos;
        transform.LookAt(lookAtPos);
        // Time.time % 1 places the arrow along the segment; at time 3.25 it sits a quarter of the
        // way from pos to lookAtPos.
        transform.position = Vector3.Lerp(pos, lookAtPos, Time.time % 1f);
    }

    public void Set_Pos()
    {
        // This overload takes both points from braker.BR instead of arguments.
        pos = braker.BR.pos_for_target;
        lookAtPos = braker.BR.pos_for_lookat;
        transform.position = pos;
        transform.LookAt(lookAtPos);
        transform.position = Vector3.Lerp(pos, lookAtPos, Time.time % 1f);
    }

    public void Set_Opacity()
    {
        // Alpha is opacity × 0.3 × interface alpha; for example 1 × 0.3 × 0.5 = 0.15.
        color.a = opacity * 0.3f * ctrl.top_interface.alpha;
        mat.SetColor(colorID, color);
        if (opacity < 0.05)
        {
            rend.enabled = false;
            spRend.enabled = false;
            enabled = false;
        }
        else
        {
            rend.enabled = true;
            spRend.enabled = true;
            enabled = true;
        }
    }
    public void Set_Opacity(float opacity_to_set)
    {
        opacity = opacity_to_set;
        color.a = opacity * 0.3f * ctrl.top_interface.alpha;
        mat.SetColor(colorID, color);

        if (opacity < 0.05)
        {
            // Unlike the parameterless overload, this one only toggles renderers when the enabled
            // state actually changes.
            if (enabled)
            {
                rend.enabled = false;
                spRend.enabled = false;
                enabled = false;
            }
        }
        // Enable the renderer
        else
        {
            if (!enabled)
            {
                rend.enabled = true;
                spRend.enabled = true;
                enabled = true;
            }
        }
    }
    
    void Update()
    {
        if (rend.isVisible)
        {
            dist = Mathf.Min(Vector3.SqrMagnitude(controls.CTRL.train.pos - pos), Vector3.SqrMagnitude(controls.CTRL.train.pos_for_reverse - pos));
            // dist is squared, from the nearer of the train's two positions. At 9 or less (3
            // units) the arrow stays at pos; at 109 or more it gets the full slide; at 59 it
            // slides half as far.
            transform.position = Vector3.Lerp(pos, lookAtPos, Time.time % 1f * Mathf.Clamp01((dist - 9f) * 0.01f));
        }
    }
}
