/*
 * Fades a pooled smoke effect over life seconds and returns it to the Crash_FX pool by index. Type
 * 1 fades from alpha 0.2 and ramps its start speed towards 5; type 2 fades from full alpha; type 0
 * does nothing.
 */
using UnityEngine;

public class Smoke_Crash : MonoBehaviour
{
    public int index;
    public int type; //0 - not used, 1 - small smoke, 2 - crash smoke
    public float life;
    public float time;
    public Color color;

    ParticleSystem particles;
    ParticleSystem.MainModule main;
    ParticleSystem.EmissionModule emission;

    public bool return_to_pool_called;

    public float startSpeed;

    float koef;

    void Start()
    {
        particles = GetComponent<ParticleSystem>();
        main = particles.main;
        emission = particles.emission;
        color = main.startColor.color;
    }

    void OnDisable()
    {
        if (Crash_FX.FX != null) Crash_FX.FX.return_to_pool_invoker(index);
    }

    void Update()
    {
        if (type != 0)
        {
            time += Time.deltaTime;

            koef = time / life;

            if (type == 1)
            {
                color.a = Mathf.Lerp(0.2f, 0, koef);
                main.startSpeed = Mathf.Lerp(startSpeed, 5, koef);
            }
            else
            {
                color.a = Mathf.Lerp(1, 0, koef);
            }

            main.startColor = color;

            // From 90% of life onward no new particles are emitted (life 10 gives 9 seconds). The
            // effect goes back to the pool once the last particle is gone, and the flag prevents a
            // second return.
            if (time > life * 0.9f)
            {
                emission.rateOverTime = 0;

                if (particles.particleCount == 0 && !return_to_pool_called)
                {
                    Crash_FX.FX.return_to_pool_invoker(index);
                    return_to_pool_called = true;
                }
            }
        }
    }
}
