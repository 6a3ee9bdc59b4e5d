/*
 * Draws a polyline whose alpha can be faded; Start caches the LineRenderer and the _TintColor of
 * the shared material, so both setters need Start to have run first. set_opacity writes to the
 * shared material, which changes every renderer that uses it.
 */
using UnityEngine;

public class path_highlight : MonoBehaviour
{
    private LineRenderer line;
    private Vector3[] points;
    private Renderer rend;
    private Color color;
    private int colorID;

    public void set_position(Vector3[] points)
    {
        line.positionCount = points.Length;
        line.SetPositions(points);
    }
    public void set_opacity(float opacity)
    {
        color.a = opacity;
        rend.sharedMaterial.SetVector(colorID, color);

    }


    void Start()
    {
        line = GetComponent<LineRenderer>();
        rend = GetComponent<Renderer>();
        colorID = Shader.PropertyToID("_TintColor");
        color = rend.sharedMaterial.GetVector(colorID);
    }
}
