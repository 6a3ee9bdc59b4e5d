/*
 * Places a blocker on the path segment cur..cur+1, marks that segment occupied every frame, pulses
 * its color while visible, and plays its audio only within 600 units of the main train. At Start
 * it stays with probability propability, or always when force_enabled; otherwise it deactivates
 * and frees the segment. Saving records the names of blockers on the map, and LoadData removes any
 * blocker whose name is absent. Restart reactivates only blockers that were present at start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Blocker : MonoBehaviour, IDataPersistence
{

    public int cur;
    public bool set_position_on_path = true;
    public bool set_position_on_nearest_point;
    public bool force_enabled;
    [Range(0f, .99f)]
    public float beetween_two_points;
    public Color color;
    Color curcolor;

    public float propability = 1;//0-1
    PathAnalizer pathanalizer;

    Color colorminimap = new Color(0.4f,0,0,1);

    MaterialPropertyBlock propBlock;
    int colorID;
    Renderer rend;
    float time = 0;

    bool isOnMapAtStart = true;
    public int seed;
    float distToMaintrain;
    ObjectsGenerator objgen;
    public bool near_main_status = false;
    public bool near_main_status_last = false;
    public AudioSource audiosource;
    GameObject minimapIcon;

    public void LoadData(ref GameData data)
    {

        // The presence of this object's name in the saved list is the only state restored;
        // position is recomputed in Start.
        if (data.blockersState.Contains(this.name))
        {
            isOnMapAtStart = true;
            enabled = true;
        }
        else
        {
            RemoveFromMap();
            isOnMapAtStart = false;
        }

    }

    public void SaveData(ref GameData data)
    {
        // The check keeps the list free of duplicate names across repeated saves.
        if (!data.blockersState.Contains(this.name))
        {
            data.blockersState.Add(this.name);
        }
    }

    public void RemoveFromMap() {

        // The guard makes removal happen once, so an already inactive blocker does not release its
        // segment again.
        if (gameObject.activeSelf)
        {

            if (audiosource)
                audiosource.Stop();

            // Falls back to the static instance when called before Start has cached pathanalizer.
            if (pathanalizer)
                pathanalizer.deoccupy(cur);
            else
                PathAnalizer.PA.deoccupy(cur);

            gameObject.SetActive(false);
        }
    }
    public void Restart()
    {

        // Blockers rejected at start or removed by loaded data stay hidden on restart.
        if (isOnMapAtStart)
        {
            gameObject.SetActive(true);
        }
    }

    public void ShowIconOnMap(bool show)
    {
        // The icon is toggled only while the blocker itself is active.
        if (gameObject.activeSelf)
        {
            minimapIcon.gameObject.SetActive(show);
        }
    }

    void Start()
    {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
      
        minimapIcon = transform.Find("Minimap_Icon").gameObject;
        minimapIcon.gameObject.SetActive(false);

        pathanalizer = PathAnalizer.PA;
        // Seeding from the current milliseconds plus the sibling index gives blockers that start
        // in the same frame different rolls.
        Random.InitState(System.DateTime.Now.Millisecond + transform.GetSiblingIndex());

        // Random.value lies in [0,1], so propability 1 always keeps the blocker.
        if (Random.value <= propability || force_enabled)
        {
           
            // cur+1 must be a valid index into points; a beetween_two_points of 0.5 puts the
            // blocker halfway along the segment.
            transform.position = Vector3.Lerp(pathanalizer.points[cur], pathanalizer.points[cur+1], beetween_two_points);
            transform.LookAt(pathanalizer.points[cur + 1]);

            rend = transform.GetChild(0).GetComponent<Renderer>();
            propBlock = new MaterialPropertyBlock();
            colorID = Shader.PropertyToID("_Color");
            rend.GetPropertyBlock(propBlock);
            // The block gets the fixed minimap color and is applied only to the minimap quad; the
            // main renderer is recolored in Update.
            propBlock.SetColor(colorID, colorminimap);
            transform.Find("Quad_minimap").GetComponent<Renderer>().SetPropertyBlock(propBlock);

            isOnMapAtStart = true;
        }
        else {
            RemoveFromMap();
            isOnMapAtStart = false;
        }



        
    }

    void Update()
    {
        // Re-marked every frame, so the segment stays occupied as long as this component runs.
        pathanalizer.occupy_by_blocker(cur);

        

        if (rend.isVisible)
        {
            time += Time.deltaTime;
           
            // (time*2) % 1.2 ramps from 0 to 1.2 every 0.6 s, and Lerp clamps above 1, so the
            // color fades from black to color over 0.5 s and then holds for 0.1 s.
            curcolor = Color.Lerp(Color.black, color, (time*2) % (1.2f));
            propBlock.SetColor(colorID, curcolor);
            rend.SetPropertyBlock(propBlock);
        }


        distToMaintrain = Vector3.SqrMagnitude(objgen.maintrain.pos - transform.position);
        
        // Comparing squared distance with 600 squared avoids a square root.
        if (distToMaintrain > 360000) //sqrt=600
        {
            near_main_status = false;
        }
        else
        {
            near_main_status = true;
        }
        // Audio starts or stops only when the near state changes, not every frame.
        if (near_main_status != near_main_status_last)
        {
            near_main_status_last = near_main_status;
            if (near_main_status)
                audiosource.Play();
            else
                audiosource.Stop();
        }
    }
}
