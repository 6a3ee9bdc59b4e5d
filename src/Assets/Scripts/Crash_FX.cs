using UnityEngine;

//pool of crash smoke: the Smoke_Crash children of this object. set_to_gamobject puts smoke on a crashed wagon or car,
//Smoke_Crash hands its item back through return_to_pool_invoker when the smoke is gone or the item is disabled
public class Crash_FX : MonoBehaviour
{
    public static Crash_FX FX;

    public float small_smoke_life = 5f;
    public float crash_smoke_life = 10f;    //multiplied by the explosiability of the wagon
    public float small_smoke_start_speed = 10f;

    Smoke_Crash[] pool;
    ParticleSystem[] pool_particles;
    ParticleSystem.MinMaxCurve[] pool_rate;
    bool[] in_use;
    bool[] return_required;

    void Awake()
    {
        FX = this;

        // true includes inactive children, so items already disabled in the scene still join the
        // pool.
        pool = GetComponentsInChildren<Smoke_Crash>(true);
        pool_particles = new ParticleSystem[pool.Length];
        pool_rate = new ParticleSystem.MinMaxCurve[pool.Length];
        in_use = new bool[pool.Length];
        return_required = new bool[pool.Length];
        for (int i = 0; i < pool.Length; i++)
        {
            // Each item keeps its slot index to hand back through return_to_pool_invoker.
            pool[i].index = i;
            pool[i].type = 0;
            pool_particles[i] = pool[i].GetComponent<ParticleSystem>();
            // The starting rate is captured once here and restored on every reuse.
            pool_rate[i] = pool_particles[i].emission.rateOverTime;
            pool[i].gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (FX == this) FX = null;
    }

    //1 - small smoke, always; 2 - crash smoke, as long as the wagon is explosiable (0 - none)
    public void set_to_gamobject(GameObject obj, Vector3 pos, float explosiable)
    {
        set_smoke(obj, pos, 1, small_smoke_life);
        if (explosiable > 0f)
        {
            // E.g. crash_smoke_life 10 with explosiable 1.5 gives 15.
            set_smoke(obj, pos, 2, crash_smoke_life * explosiable);
        }
    }

    void set_smoke(GameObject obj, Vector3 pos, int type, float life)
    {
        int i = get_free_index();
        // With every slot busy, the smoke is simply skipped.
        if (i < 0) return;

        in_use[i] = true;
        // Parented to the crashed object so the smoke follows it. If that object is destroyed, the
        // item goes with it, which is why null slots are skipped.
        pool[i].transform.SetParent(obj.transform);
        pool[i].transform.position = pos;
        pool[i].type = type;
        pool[i].life = life;
        pool[i].time = 0f;
        pool[i].startSpeed = small_smoke_start_speed;
        pool[i].return_to_pool_called = false;

        ParticleSystem.EmissionModule emission = pool_particles[i].emission;
        emission.rateOverTime = pool_rate[i];
        pool[i].gameObject.SetActive(true);
        pool_particles[i].Play();
    }

    int get_free_index()
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (!in_use[i] && pool[i] != null) return i;
        }
        return -1;
    }

    //called from Smoke_Crash, also from its OnDisable, where the hierarchy may not be changed: the item goes back on the next call
    public void return_to_pool_invoker(int index)
    {
        if (index < 0 || index >= pool.Length || !in_use[index]) return;
        return_required[index] = true;
        // A zero-delay Invoke defers the reparenting; the flags let one call return every item
        // flagged in the meantime.
        Invoke("return_to_pool", 0f);
    }

    void return_to_pool()
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (return_required[i])
            {
                return_required[i] = false;
                put_to_pool(i);
            }
        }
    }

    void put_to_pool(int i)
    {
        // in_use is cleared even for a destroyed item, but get_free_index skips null slots, so
        // that slot is never handed out again.
        in_use[i] = false;
        if (pool[i] == null) return; //destroyed together with its wagon
        pool[i].type = 0;
        pool[i].transform.SetParent(transform);
        pool[i].gameObject.SetActive(false);
    }

    public void restart()
    {
        // Pending deferred returns are dropped, and every item in use goes back at once.
        CancelInvoke("return_to_pool");
        for (int i = 0; i < pool.Length; i++)
        {
            return_required[i] = false;
            if (in_use[i]) put_to_pool(i);
        }
    }
}
