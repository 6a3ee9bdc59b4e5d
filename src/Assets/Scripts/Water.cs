/*
 * Scrolls a water material's wave offsets over time. Start reads the WaveSpeed vector and
 * _WaveScale float from the material and builds a per-layer scale vector. Update writes the
 * offset, wrapped into 0..1, and that scale each frame.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    public Material mat;

    Vector4 waveSpeed;
    float waveScale;
    Vector4 waveScale4;
    float localTime;
    Vector4 offset4;
    Vector4 offsetClamped;

    int WaveOffset;
    int WaveScale4;

    void Start()
    {
        waveSpeed = mat.GetVector("WaveSpeed");
        waveScale = mat.GetFloat("_WaveScale");
        // The z and w layers get 0.4 and 0.45 of the base scale.
        waveScale4 = new Vector4(waveScale, waveScale, waveScale * 0.4f, waveScale * 0.45f);

        WaveOffset = Shader.PropertyToID("_WaveOffset");
        WaveScale4 = Shader.PropertyToID("_WaveScale4");
    }

    void Update()
    {
        localTime = Time.time * 0.05f;

        offset4 = waveSpeed * (localTime * waveScale);
        // Repeat wraps each component into [0,1), so 2.3 becomes 0.3 and the offsets stay small as
        // Time.time grows.
        offsetClamped = new Vector4(Mathf.Repeat(offset4.x, 1), Mathf.Repeat(offset4.y, 1), Mathf.Repeat(offset4.z, 1), Mathf.Repeat(offset4.w, 1));

        mat.SetVector(WaveOffset, offsetClamped);
        mat.SetVector(WaveScale4, waveScale4);


    }
}
