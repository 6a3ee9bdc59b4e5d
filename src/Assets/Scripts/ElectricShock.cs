/*
 * Shows an animated spark whose colour is rerolled on a timer: red, blue or hidden. Start sets up
 * the tint property block and launches change_type, which waits a random 0 to 4 seconds and then
 * calls gettype every 7 seconds. While the spark is visible, Update steps a sprite sheet and turns
 * the sprite along the camera. A train pantograph entering the trigger while the spark is coloured
 * starts a shock on that train, using the colour's type.
 */
using System.Collections;
using UnityEngine;

public class ElectricShock : MonoBehaviour {

    private int index;
    private int uindex;
    private int vindex;
    private Vector2 size;
    private Vector2 offset;
    private Transform spritetransform;
    public float tileX = 4;
    public float tileY = 4;
    public float fps = 30;

    public float red_prob = 40;
    public float blue_prob = 60;
    private int type;
    private int lasttype;
    WaitForSeconds rnddelay;

    private Color color_red = new Color(1, 0.40392157f, 0, 1);
    private Color color_blue = new Color(0, 0.40392157f, 1, 1);
    WaitForSeconds delay = new WaitForSeconds(7);
    private Color curcolor;
    private MaterialPropertyBlock propBlock;
    int colorID;

    private Renderer rend;

    TrainCollisionMain tc;

    float time;

    Camera camera;

    public void gettype()
    {
        // dc is 0..99. With the defaults, 61 to 99 gives blue (type 1), 0 to 39 gives red (type
        // -1), and 40 to 60 hides it (type 0). Red is checked last, so it wins if the ranges
        // overlap.
        var dc = Random.Range(0, 100);
        lasttype = type;
        type = 0;
        curcolor = Color.grey;
        rend.enabled = false;
        if (dc > blue_prob)
        {
            type = 1;
            curcolor = color_blue;
            rend.enabled = true;
        }
        if (dc < red_prob)
        {
            type = -1;
            curcolor = color_red;
            rend.enabled = true;
        }
        // Rewrites the property block only when the type changes.
        if (lasttype != type)
        {
            propBlock.SetColor(colorID, curcolor);
            rend.SetPropertyBlock(propBlock);
        }
    }

    void Start()
    {
        camera = Camera.main;
        // The random first delay staggers sparks so they do not all switch at once.
        rnddelay = new WaitForSeconds(UnityEngine.Random.Range(0,4f));
        if (Advertisment.AD != null)
        {
            rend = transform.GetChild(0).GetComponent<Renderer>();
            spritetransform = transform.GetChild(0).GetComponent<Transform>();
            transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            rend = transform.GetChild(0).GetComponent<Renderer>();
            spritetransform = transform.GetChild(0).GetComponent<Transform>();
            transform.GetChild(1).gameObject.SetActive(false);
        }
        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_TintColor");

        rend.GetPropertyBlock(propBlock);
        gettype();

        // Written again here because gettype skips the write when the first type equals the
        // default 0.
        propBlock.SetColor(colorID, curcolor);
        rend.SetPropertyBlock(propBlock);


        size = new Vector2(1 / tileX, 1 / tileY);

        StartCoroutine("change_type");
    }


    private void OnTriggerEnter(Collider other)
    {
        // Only a collider named "pantograf" under a TrainCollisionMain whose collision_type is 0
        // triggers the shock.
        if (type != 0 && other.name == "pantograf")
        {
            tc = other.GetComponentInParent<TrainCollisionMain>();
            if (tc != null)
            {
                if (tc.collision_type == 0)
                {
                    tc.mtcur.start_train_shock(type);
                }
            }
            

        }
    }

    IEnumerator change_type()
    {
        yield return rnddelay;
        while (true)
        {
            gettype();
            yield return delay;
        }
    }

    void Update()
    {

        if (rend.isVisible)
        {
            time += Time.deltaTime;
            // Example with 4x4 tiles at 30 fps: time 0.5 gives frame 15, which is column 3, row 3
            // and offset (0.75, 0). Rows count down from the top of the texture.
            index = (int)(time * fps);
            index = (int)(index % (tileX * tileY));

            uindex = (int)(index % tileX);
            vindex = (int)(index / tileX);
            offset = new Vector2(uindex * size.x, 1f - size.y - vindex * size.y);
            // sharedMaterial changes the material for every renderer that uses it.
            rend.sharedMaterial.SetTextureOffset("_MainTex", offset);
            rend.sharedMaterial.SetTextureScale("_MainTex", size);



            spritetransform.forward = camera.transform.forward;

        }

    }

}
