/*
 * Keeps only the scene tiles near the camera and the train active. Each child of this object is
 * one tile, and its name gives its grid cell as two integers joined by 'x'. Start can assign
 * per-tile shadow textures and colour-keyword material copies to terrain objects. It then indexes
 * every child into a dense grid so the cells around a point can be looked up directly. FixedUpdate
 * runs whichever routine update_cur holds: the hard routines toggle GameObjects with SetActive,
 * and the smooth ones go through each tile's TileEnable component. update_hard and update_smooth
 * enable near tiles around several reference points, then sweep a small round-robin slice of tiles
 * and switch off at most one far tile per call.
 */
using static controls;
using UnityEngine;

public class DisableFarObjects : MonoBehaviour
{
    /// <summary>
    /// unit is the world size of one grid cell along x and z. dist is a Manhattan radius in cells:
    /// with 1.5, a tile is near when its x and z cell differences add up to at most 1.
    /// </summary>
    public float unit = 500, dist = 1.5f;
    /// <summary>
    /// Number of tiles one sweep may inspect per call; Awake replaces the inspector value with the
    /// DataSettings one.
    /// </summary>
    public int steps = 10;
    private string Level_name;
    /// <summary>
    /// During Start these hold the minimum (xOffset, zOffset) and maximum (xCount, zCount) parsed
    /// cell, starting from the 1000 and -1000 sentinels. Afterwards xOffset is the negated minimum,
    /// so cell + xOffset is a grid index, and xCount is the largest valid index.
    /// </summary>
    private int xOffset=1000, zOffset=1000, xCount=-1000, zCount=-1000;
    private float unit_inverse;
    private float time_cur;
    /// <summary>
    /// Parsed cell of each child, indexed the same way as child and childTileEnable.
    /// </summary>
    private int[] xPos, zPos;
    /// <summary>
    /// Maps a grid index to a child index, with -1 for a cell that has no tile.
    /// </summary>
    private int[,] objNum;
    /// <summary>
    /// Seconds of accumulated fixed time that a camera-change routine runs before it hands control
    /// back to the normal routine.
    /// </summary>
    private static float update_during_camera_change_time = 1;
    private Transform main_train_trans;
    private CameraControl cc;
    private GameObject[] child;
    private TileEnable[] childTileEnable;
    /// <summary>
    /// Cells of the camera (xCur), the first wagon (1), the middle wagon (2), the last wagon (3)
    /// and the train collider, plus the clamped scan window; every routine overwrites these before
    /// use.
    /// </summary>
    private int xCur, xCur1, xCur2, xCur3, xStart, xEnd, xCurCollider;
    private int zCur, zCur1, zCur2, zCur3, zStart, zEnd, zCurCollider;
    private GameObject[] terrain;
    private MaterialPropertyBlock propBlock;
    private Renderer rendererer;
    private string name;
    /// <summary>
    /// Train length recorded by the previous update_smooth call, used to decide whether that call
    /// may enable more than one tile.
    /// </summary>
    private float calc_dist, last_train_length=10;
    /// <summary>
    /// Round-robin cursor into the child arrays, shared by every sweeping routine, so a sweep
    /// resumes where the previous call stopped even after the mode changes.
    /// </summary>
    private int cur_obj;
    /// <summary>
    /// The public restart field holds one of the two restart methods; Start points it at
    /// restart_hard.
    /// </summary>
    public delegate void delegate_restart();

    private void Awake()
    {
        steps = DataSettings.DS.steps_to_refresh_objects;
        // Reciprocal so the smooth routines can multiply instead of divide; unit must not be zero.
        unit_inverse=1/unit;
    }

    delegate void delegate_update();
    /// <summary>
    /// Routine that FixedUpdate runs. It is set in Start, replaced by the restart methods and
    /// set_update_during_camera_change, and reset by the camera-change routines when their time
    /// runs out.
    /// </summary>
    private delegate_update update_cur;
    /// <summary>
    /// Switches to SetActive mode and at once activates every tile near the main train's cell.
    /// Nothing is deactivated here; that is left to the sweep. It reads the arrays built in Start,
    /// so it needs Start to have run.
    /// </summary>
    public void restart_hard()
    {
        update_cur = update_hard;
        for (int i = 0; i < child.Length; i++)//refresh 
        {
            // Floor of position/unit gives the train's cell. For example, with unit 500 and the
            // train at x=1200, z=-100, the cell is (2,-1); a tile named "3x-1" is then 1+0=1 away,
            // which is within 1.5.
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if (calc_dist <= dist) child[i].SetActive(true);
        }
    }
    public delegate_restart restart;
    /// <summary>
    /// Same as restart_hard, but it enables through TileEnable.enable and leaves update_smooth
    /// running.
    /// </summary>
    public void restart_smooth()
    {
        update_cur = update_smooth;
        for (int i = 0; i < child.Length; i++)//refresh 
        {
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if (calc_dist <= dist) childTileEnable[i].enable();
        }
    }

    private void Start()
    {
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        terrain = GameObject.FindGameObjectsWithTag("terrain");
        cc = GameObject.Find("Main Camera").GetComponent<CameraControl>();
        // Shadow setup runs only when this preference is nonzero; otherwise propBlock stays null
        // and terrain materials are left as they are.
        if (PlayerPrefs.GetInt("ShadowQuality") != 0)//ShadowQuality
        {
            propBlock = new MaterialPropertyBlock();

            // Each texture name lists up to three terrain ids separated by '_'. The position of an
            // id in the name picks the colour keyword for that terrain object.
            Texture[] AllShadowTextures = Resources.LoadAll<Texture>("terrain\\" + Level_name + "\\RGBshadows\\");
            // One copy of the first terrain object's material per colour, shared by every
            // single-material terrain given that colour; this needs at least one object tagged
            // terrain.
            Material RedMaterial = new Material(terrain[0].GetComponent<Renderer>().material);
            Material GreenMaterial = new Material(terrain[0].GetComponent<Renderer>().material);
            Material BlueMaterial = new Material(terrain[0].GetComponent<Renderer>().material);
            Material RedMaterial_shadow = null;
            Material GreenMaterial_shadow = null;
            Material BlueMaterial_shadow = null;
            Material RedMaterial_glass = null;
            Material BlueMaterial_glass = null;
            Material GreenMaterial_glass = null;
            Material[] RedMaterials = new Material[3];
            Material[] GreenMaterials = new Material[3];
            Material[] BlueMaterials = new Material[3];
            // Four-slot arrays for renderers with more than three materials; slot 3 is refilled
            // from each such renderer before it is assigned.
            Material[] RedMaterialss = new Material[4];
            Material[] GreenMaterialss = new Material[4];
            Material[] BlueMaterialss = new Material[4];
            Material LastMaterial;

            for (int i = 0; i < AllShadowTextures.Length; i++)
            {
                // Worked case: a texture named "12_13_14" gives terrain12 the red variant,
                // terrain13 green and terrain14 blue. An id in a fourth or later position gets the
                // texture but no colour material.
                string[] split = AllShadowTextures[i].name.Split('_');
                for (int j = 0; j < split.Length; j++)
                {
                    for (int k = 0; k < terrain.Length; k++)
                    {
                        if (terrain[k].name == ("terrain" + split[j]))
                        {
                            rendererer = terrain[k].GetComponent<Renderer>();

                            // A single-material renderer simply gets the shared base copy for its
                            // colour.
                            if (rendererer.materials.Length == 1)
                            {
                                if (j == 0)
                                {
                                    rendererer.sharedMaterial = RedMaterial;
                                    rendererer.sharedMaterial.EnableKeyword("_COLOR_RED");
                                }
                                if (j == 1)
                                {
                                    rendererer.sharedMaterial = GreenMaterial;
                                    rendererer.sharedMaterial.EnableKeyword("_COLOR_GREEN");
                                }
                                if (j == 2)
                                {
                                    rendererer.sharedMaterial = BlueMaterial;
                                    rendererer.sharedMaterial.EnableKeyword("_COLOR_BLUE");
                                }
                            }
                            else
                            {
                                // The first multi-material renderer met creates the shadow and
                                // glass copies from its slots 1 and 2 and builds the three-slot
                                // arrays. Later renderers reuse them, so every multi-material
                                // terrain shares materials derived from that first one; it must
                                // have at least three materials.
                                if (RedMaterial_shadow is null)
                                {
                                    RedMaterial_shadow = new Material(terrain[k].GetComponent<Renderer>().materials[1]);
                                    GreenMaterial_shadow = new Material(terrain[k].GetComponent<Renderer>().materials[1]);
                                    BlueMaterial_shadow = new Material(terrain[k].GetComponent<Renderer>().materials[1]);
                                    RedMaterial_glass = new Material(terrain[k].GetComponent<Renderer>().materials[2]);
                                    BlueMaterial_glass = new Material(terrain[k].GetComponent<Renderer>().materials[2]);
                                    GreenMaterial_glass = new Material(terrain[k].GetComponent<Renderer>().materials[2]);
                                    RedMaterials[0] = RedMaterial;
                                    RedMaterials[0].EnableKeyword("_COLOR_RED");
                                    RedMaterials[1] = RedMaterial_shadow;
                                    RedMaterials[1].EnableKeyword("_COLOR_RED");
                                    RedMaterials[2] = RedMaterial_glass;
                                    RedMaterials[2].EnableKeyword("_COLOR_RED");
                                    GreenMaterials[0] = GreenMaterial;
                                    GreenMaterials[0].EnableKeyword("_COLOR_GREEN");
                                    GreenMaterials[1] = GreenMaterial_shadow;
                                    GreenMaterials[1].EnableKeyword("_COLOR_GREEN");
                                    GreenMaterials[2] = GreenMaterial_glass;
                                    GreenMaterials[2].EnableKeyword("_COLOR_GREEN");
                                    BlueMaterials[0] = BlueMaterial;
                                    BlueMaterials[0].EnableKeyword("_COLOR_BLUE");
                                    BlueMaterials[1] = BlueMaterial_shadow;
                                    BlueMaterials[1].EnableKeyword("_COLOR_BLUE");
                                    BlueMaterials[2] = BlueMaterial_glass;
                                    BlueMaterials[2].EnableKeyword("_COLOR_BLUE");

                                    cc.transparentMaterial[1] = RedMaterial_shadow;
                                    cc.transparentMaterial[2] = GreenMaterial_shadow;
                                    cc.transparentMaterial[3] = BlueMaterial_shadow;
                                    cc.transparentMaterialSet = 4;

                                    for (int z = 0; z < 3; z++)
                                    {
                                        RedMaterialss[z] = RedMaterials[z];
                                        GreenMaterialss[z] = GreenMaterials[z];
                                        BlueMaterialss[z] = BlueMaterials[z];
                                    }
                                }
                                if (j == 0)
                                {
                                    // A renderer with exactly three materials gets the three-slot
                                    // array. Otherwise it keeps its own slot 3 material as the
                                    // fourth entry, and only four slots are assigned.
                                    if (rendererer.materials.Length == 3)
                                        rendererer.sharedMaterials = RedMaterials;
                                    else
                                    {
                                        LastMaterial = rendererer.sharedMaterials[3];
                                        RedMaterialss[3] = LastMaterial;
                                        rendererer.sharedMaterials = RedMaterialss;
                                    }
                                }
                                if (j == 1)
                                {
                                    if (rendererer.materials.Length == 3)
                                        rendererer.sharedMaterials = GreenMaterials;
                                    else
                                    {
                                        LastMaterial = rendererer.sharedMaterials[3];
                                        GreenMaterialss[3] = LastMaterial;
                                        rendererer.sharedMaterials = GreenMaterialss;
                                    }
                                }
                                if (j == 2)
                                {
                                    if (rendererer.materials.Length == 3)
                                        rendererer.sharedMaterials = BlueMaterials;
                                    else
                                    {
                                        LastMaterial = rendererer.sharedMaterials[3];
                                        BlueMaterialss[3] = LastMaterial;
                                        rendererer.sharedMaterials = BlueMaterialss;
                                    }
                                }
                            }

                            // The property block carries a texture per renderer, so terrains that
                            // share one material still show their own shadow texture. Reading the
                            // block first keeps any other properties already set on it.
                            rendererer.GetPropertyBlock(propBlock);
                            propBlock.SetTexture("_ShadowTex", AllShadowTextures[i]);
                            rendererer.SetPropertyBlock(propBlock);
                            // Stops searching terrain objects for this id once one matches; the
                            // next id in the name is still processed.
                            break;
                        }
                    }
                }
            }
        }
        // The main train transform is the first child of the object named "train"; only Start and
        // the restart methods measure distance from it.
        main_train_trans = GameObject.Find("train").transform.GetChild(0).GetComponent<Transform>();
        child = new GameObject[gameObject.transform.childCount];
        childTileEnable = new TileEnable[gameObject.transform.childCount];
        xPos = new int[gameObject.transform.childCount];
        zPos = new int[gameObject.transform.childCount];
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            child[i] = gameObject.transform.GetChild(i).gameObject;
            childTileEnable[i] = child[i].GetComponent<TileEnable>();
            // int.Parse throws unless the name is two integers around an 'x'; a negative value
            // such as "3x-1" parses.
            string[] split = child[i].name.Split('x');

            xPos[i] = int.Parse(split[0]);
            zPos[i] = int.Parse(split[1]);

            // Running minimum and maximum of the parsed cells, turned into the grid bounds below.
            if (xPos[i] < xOffset)
                xOffset = xPos[i];
            if (zPos[i] < zOffset)
                zOffset = zPos[i];

            if (xPos[i] > xCount)
                xCount = xPos[i];
            if (zPos[i] > zCount)
                zCount = zPos[i];

            // Initial state: tiles near the main train's cell are active and all others inactive,
            // before any update routine runs.
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if (calc_dist > dist)
                child[i].SetActive(false);
            else child[i].SetActive(true);
        }
        // Span of cells, for example x cells 3 to 4 give 2 columns.
        xCount = xCount - xOffset + 1;
        zCount = zCount - zOffset + 1;

        objNum = new int[xCount, zCount];
        for (int x = 0; x < xCount; x++)
            for (int z = 0; z < zCount; z++)
                objNum[x, z] = -1;
        // If two children share coordinates, the later one overwrites the earlier in objNum, so
        // grid scans reach only the last one.
        for (int i = 0; i < gameObject.transform.childCount; i++)
            objNum[xPos[i] - xOffset, zPos[i] - zOffset] = i;

        // Negating turns the minimum into an offset added to a cell, and decrementing makes the
        // counts inclusive maximum indices for Clamp and the <= loops. Example: x cells 3..4 give
        // xOffset -3 and xCount 1, so camera cell 4 maps to index 1.
        xOffset = -xOffset;
        zOffset = -zOffset;
        xCount--;
        zCount--;

        // The component starts in hard (SetActive) mode.
        restart = restart_hard;
        update_cur = update_hard;
    }
    /// <summary>
    /// After a camera change, for one second of accumulated fixed time, enables tiles near the
    /// camera's new cell on every step and disables nothing, then returns to update_hard.
    /// </summary>
    void update_hard_during_camera_change()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > update_during_camera_change_time)
            update_cur = update_hard;

        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);

        // The window is a square of 2*dist1+1 cells centred on the camera cell, clamped to the
        // grid, and the Manhattan test then trims its corners. With dist 1.5, dist1 is 1, so 9
        // cells are scanned and 5 can pass. If the camera is far off the grid, both ends clamp to
        // the edge and the distance test rejects those cells.
        int middle_x = xCur, middle_z = zCur, dist1 = (int)dist;
        xStart = middle_x + xOffset - dist1;
        zStart = middle_z + zOffset - dist1;
        xEnd = xStart+dist1*2;
        zEnd = zStart+dist1*2;
        xStart = Mathf.Clamp(xStart, 0, xCount);
        xEnd = Mathf.Clamp(xEnd, 0, xCount);
        zStart = Mathf.Clamp(zStart, 0, zCount);
        zEnd = Mathf.Clamp(zEnd, 0, zCount);
        for (int i = xStart; i <= xEnd; i++)
            for (int j = zStart; j <= zEnd; j++)
            {
                if (objNum[i, j] == -1) continue;
                calc_dist = Mathf.Abs(xPos[objNum[i, j]] - middle_x) + Mathf.Abs(zPos[objNum[i, j]] - middle_z);
                if (calc_dist > dist1) continue;
                if (!child[objNum[i, j]].activeSelf)
                    child[objNum[i, j]].SetActive(true);
            }
    }
    /// <summary>
    /// Walks round-robin over up to steps*2 tiles, enables the first near tile that is inactive,
    /// then stops.
    /// </summary>
    void update_hard_during_camera_change_old()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > update_during_camera_change_time)
            update_cur = update_hard;
        int i;
        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);
        for (i = 0; i < steps * 2; i++)
        {
            calc_dist = Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur);
            if (calc_dist <= dist)
            {
                if (!child[cur_obj].activeSelf)
                    child[cur_obj].SetActive(true);
                else
                {
                    cur_obj++;
                    if (cur_obj > xPos.Length - 1)
                        cur_obj = 0;
                    continue;
                }
                break;
            }
            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }

    //==============================================





    void update_smooth_during_camera_change()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > update_during_camera_change_time)
            update_cur = update_smooth;

        xCur = (int)Mathf.Floor(cc.curpos.x * unit_inverse);
        zCur = (int)Mathf.Floor(cc.curpos.z * unit_inverse);

        int middle_x = xCur, middle_z = zCur, dist1 = (int)dist;
        xStart = middle_x + xOffset - dist1;
        zStart = middle_z + zOffset - dist1;
        xEnd = xStart + dist1 * 2;
        zEnd = zStart + dist1 * 2;
        xStart = Mathf.Clamp(xStart, 0, xCount);
        xEnd = Mathf.Clamp(xEnd, 0, xCount);
        zStart = Mathf.Clamp(zStart, 0, zCount);
        zEnd = Mathf.Clamp(zEnd, 0, zCount);
        for (int i = xStart; i <= xEnd; i++)
            for (int j = zStart; j <= zEnd; j++)
            {
                if (objNum[i, j] == -1) continue;
                if (childTileEnable[objNum[i, j]].curenable_status) continue;
                calc_dist = Mathf.Abs(xPos[objNum[i, j]] - middle_x) + Mathf.Abs(zPos[objNum[i, j]] - middle_z);
                if (calc_dist > dist1) continue;
                childTileEnable[objNum[i, j]].enable_delayed();
            }
    }
    /// <summary>
    /// Calls enable_delayed on every near tile among the steps*2 tiles inspected, with no early
    /// stop, then hands back to update_smooth after the timeout.
    /// </summary>
    void update_smooth_during_camera_change_old()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > update_during_camera_change_time)
            update_cur = update_smooth;
        int i;
        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);
        for (i = 0; i < steps * 2; i++)
        {
            calc_dist = Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur);
            if (calc_dist <= dist)
            {
                childTileEnable[cur_obj].enable_delayed();
            }
            
            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }
    //===========================================================
    void update_hard()//for all
    {
        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);
        xCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].x / unit);
        zCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].z / unit);
        // Real_wagon_count >> 1 picks the middle wagon, for example index 2 for 5 wagons; this
        // needs Real_wagon_count of at least 1 and that many entries in wagon_pos.
        xCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].x / unit);
        zCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].z / unit);
        xCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count-1].x / unit);
        zCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].z / unit);

        //================================================================
        int middle_x = xCur, middle_z = zCur, dist1 = (int)dist;
        // Pass 0 uses the camera cell and passes 1 to 3 the wagon cells; the same window scan runs
        // around each.
        for(int cur_cam=0;cur_cam<4;cur_cam++)
        {
            if (cur_cam == 1)
            {
                middle_x = xCur1;
                middle_z = zCur1;
            }
            if (cur_cam == 2)
            {
                middle_x = xCur2;
                middle_z = zCur2;
            }
            if (cur_cam == 3)
            {
                middle_x = xCur3;
                middle_z = zCur3;
            }
            xStart = middle_x + xOffset - dist1;
            zStart = middle_z + zOffset - dist1;
            xEnd = xStart + dist1 * 2;
            zEnd = zStart + dist1 * 2;
            xStart = Mathf.Clamp(xStart, 0, xCount);
            xEnd = Mathf.Clamp(xEnd, 0, xCount);
            zStart = Mathf.Clamp(zStart, 0, zCount);
            zEnd = Mathf.Clamp(zEnd, 0, zCount);
            for (int i = xStart; i <= xEnd; i++)
                for (int j = zStart; j <= zEnd; j++)
                {
                    if (objNum[i, j] == -1) continue;
                    calc_dist = Mathf.Abs(xPos[objNum[i, j]] - middle_x) + Mathf.Abs(zPos[objNum[i, j]] - middle_z);
                    if (calc_dist > dist1) continue;
                    if (!child[objNum[i, j]].activeSelf)
                        child[objNum[i, j]].SetActive(true);
                }
        }

        //================================================================
        int st;
        // A tile is far only if it is farther than dist from all four reference cells.
        for (st = 0; st < steps; st++)
        {
            calc_dist = Mathf.Min(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur), Mathf.Abs(xPos[cur_obj] - xCur1) + Mathf.Abs(zPos[cur_obj] - zCur1), Mathf.Abs(xPos[cur_obj] - xCur2) + Mathf.Abs(zPos[cur_obj] - zCur2), Mathf.Abs(xPos[cur_obj] - xCur3) + Mathf.Abs(zPos[cur_obj] - zCur3));
            if (calc_dist > dist)
            {
                // A far active tile is deactivated and the loop breaks without advancing the
                // cursor, so the next call starts at it, finds it inactive and moves on. At most
                // steps tiles are inspected and one is deactivated per call; with 200 tiles and
                // steps 10, one full pass takes at least 20 calls.
                if (child[cur_obj].activeSelf)  child[cur_obj].SetActive(false);
                else { cur_obj++; if (cur_obj > xPos.Length - 1) cur_obj = 0; continue; }
                break;
            }
            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }
    /// <summary>
    /// One round-robin pass of up to steps tiles that stops at the first change in either
    /// direction: a far active tile is deactivated or a near inactive one is activated.
    /// </summary>
    void update_hard_old()
    {
        int i;
        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);
        xCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].x / unit);
        zCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].z / unit);
        xCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].x / unit);
        zCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].z / unit);
        xCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count-1].x / unit);
        zCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].z / unit);
        for (i = 0; i < steps; i++)
        {
            calc_dist = Mathf.Min(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur), Mathf.Abs(xPos[cur_obj] - xCur1) + Mathf.Abs(zPos[cur_obj] - zCur1), Mathf.Abs(xPos[cur_obj] - xCur2) + Mathf.Abs(zPos[cur_obj] - zCur2), Mathf.Abs(xPos[cur_obj] - xCur3) + Mathf.Abs(zPos[cur_obj] - zCur3));
            if (calc_dist > dist)
            {
                if (child[cur_obj].activeSelf)
                {
                    child[cur_obj].SetActive(false);
                    break;
                }
            }
            else
            if (!child[cur_obj].activeSelf)
            {
                child[cur_obj].SetActive(true);
                break;
            }

            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }

    //================================================================================
    void update_smooth()//for all
    {
        xCur = (int)Mathf.Floor(cc.curpos.x * unit_inverse);
        zCur = (int)Mathf.Floor(cc.curpos.z * unit_inverse);
        xCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].x * unit_inverse);
        zCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].z * unit_inverse);
        xCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].x * unit_inverse);
        zCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].z * unit_inverse);
        xCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count-1].x * unit_inverse);
        zCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].z * unit_inverse);
        xCurCollider= (int)Mathf.Floor(CTRL.train.colpos.x * unit_inverse);
        zCurCollider= (int)Mathf.Floor(CTRL.train.colpos.z * unit_inverse);

        //================================================================
        int middle_x = xCur, middle_z = zCur, dist1 = (int)dist;
        for (int cur_cam = 0; cur_cam < 5; cur_cam++)
        {
            if (cur_cam == 1)
            {
                middle_x = xCur1;
                middle_z = zCur1;
            }
            if (cur_cam == 2)
            {
                middle_x = xCur2;
                middle_z = zCur2;
            }
            if (cur_cam == 3)
            {
                middle_x = xCur3;
                middle_z = zCur3;
            }
            if (cur_cam == 4)
            {
                middle_x = xCurCollider;
                middle_z = zCurCollider;
            }
            xStart = middle_x + xOffset - dist1;
            zStart = middle_z + zOffset - dist1;
            xEnd = xStart + dist1 * 2;
            zEnd = zStart + dist1 * 2;
            xStart = Mathf.Clamp(xStart, 0, xCount);
            xEnd = Mathf.Clamp(xEnd, 0, xCount);
            zStart = Mathf.Clamp(zStart, 0, zCount);
            zEnd = Mathf.Clamp(zEnd, 0, zCount);
            for (int i = xStart; i <= xEnd; i++)
                for (int j = zStart; j <= zEnd; j++)
                {
                    if (objNum[i, j] == -1) continue;
                    if (childTileEnable[objNum[i, j]].curenable_status) continue;
                    calc_dist = Mathf.Abs(xPos[objNum[i, j]] - middle_x) + Mathf.Abs(zPos[objNum[i, j]] - middle_z);
                    if (calc_dist > dist1) continue;
                    childTileEnable[objNum[i, j]].enable_delayed();
                    // After one enable the call returns, skipping the sweep, unless the train
                    // length grew since the last call. When it grew, this call keeps enabling
                    // every near tile and then runs the sweep too.
                    if (CTRL.train.length <= last_train_length)
                    {
                        last_train_length = CTRL.train.length;
                        return;
                    }
                }
        }
        last_train_length = CTRL.train.length;
        //================================================================
        int st;
        for (st = 0; st < steps; st++)
        {
            calc_dist = Mathf.Min(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur), Mathf.Abs(xPos[cur_obj] - xCur1) + Mathf.Abs(zPos[cur_obj] - zCur1), Mathf.Abs(xPos[cur_obj] - xCur2) + Mathf.Abs(zPos[cur_obj] - zCur2), Mathf.Abs(xPos[cur_obj] - xCur3) + Mathf.Abs(zPos[cur_obj] - zCur3), Mathf.Abs(xPos[cur_obj] - xCurCollider) + Mathf.Abs(zPos[cur_obj] - zCurCollider));
            if (calc_dist > dist)
            {
                // A far tile still marked enabled gets disable_delayed, and the loop breaks
                // without advancing, so the next call starts from this tile.
                if (childTileEnable[cur_obj].curenable_status)
                {
                    childTileEnable[cur_obj].disable_delayed();
                    break;
                }
            }

            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }
    /// <summary>
    /// Inspects up to steps tiles round-robin and calls disable_delayed or enable_delayed on each
    /// one by distance from the camera and three wagons, with no early stop.
    /// </summary>
    void update_smooth_old()
    {
        int i;
        xCur = (int)Mathf.Floor(cc.curpos.x / unit);
        zCur = (int)Mathf.Floor(cc.curpos.z / unit);
        xCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].x / unit);
        zCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].z / unit);
        xCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].x / unit);
        zCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].z / unit);
        xCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count-1].x / unit);
        zCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].z / unit);
        for (i = 0; i < steps; i++)
        {
            calc_dist = Mathf.Min(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur), Mathf.Abs(xPos[cur_obj] - xCur1) + Mathf.Abs(zPos[cur_obj] - zCur1), Mathf.Abs(xPos[cur_obj] - xCur2) + Mathf.Abs(zPos[cur_obj] - zCur2), Mathf.Abs(xPos[cur_obj] - xCur3) + Mathf.Abs(zPos[cur_obj] - zCur3));
            if (calc_dist > dist)
            {
                childTileEnable[cur_obj].disable_delayed();
            }
            else
            {
                childTileEnable[cur_obj].enable_delayed();
            }

            cur_obj++;
            if (cur_obj > xPos.Length - 1)
                cur_obj = 0;
        }
    }
    //=========================================================================
    private void FixedUpdate()
    {
        // Runs at the fixed time step, which is why the camera-change timers add
        // Time.fixedDeltaTime.
        update_cur();
    }
    /// <summary>
    /// Restarts the one-second window and always installs the hard camera-change routine, whichever
    /// mode restart last chose.
    /// </summary>
    public void set_update_during_camera_change()
    {
        time_cur = 0;
        update_cur = update_hard_during_camera_change;
    }
    /// <summary>
    /// Checks every tile, not the grid window, so its cost grows with the tile count; it only
    /// activates tiles near the cell containing pos.
    /// </summary>
    public void fast_enable_near_pos(Vector3 pos)
    {
        xCur = (int)Mathf.Floor(pos.x * unit_inverse);
        zCur = (int)Mathf.Floor(pos.z * unit_inverse);
        for (int i = 0; i < xPos.Length; i++)
        {
            calc_dist = Mathf.Abs(xPos[i] - xCur) + Mathf.Abs(zPos[i] - zCur);
            if (calc_dist <= dist)
            {
                if (!child[i].activeSelf)
                    child[i].SetActive(true);
            }
        }
    }
    /// <summary>
    /// Uses the same five reference cells as update_smooth but checks every tile and calls
    /// SetActive directly, bypassing TileEnable's delay and the per-call limits.
    /// </summary>
    public void fast_enable_after_load()//enable objects to visible trajectory after load
    {
        xCur = (int)Mathf.Floor(cc.curpos.x * unit_inverse);
        zCur = (int)Mathf.Floor(cc.curpos.z * unit_inverse);
        xCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].x * unit_inverse);
        zCur1 = (int)Mathf.Floor(CTRL.train.wagon_pos[0].z * unit_inverse);
        xCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].x * unit_inverse);
        zCur2 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count >> 1].z * unit_inverse);
        xCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].x * unit_inverse);
        zCur3 = (int)Mathf.Floor(CTRL.train.wagon_pos[CTRL.train.Real_wagon_count - 1].z * unit_inverse);
        xCurCollider = (int)Mathf.Floor(CTRL.train.colpos.x * unit_inverse);
        zCurCollider = (int)Mathf.Floor(CTRL.train.colpos.z * unit_inverse);
        for (int i = 0; i < xPos.Length; i++)
        {
            calc_dist =  Mathf.Min(Mathf.Abs(xPos[i] - xCur) + Mathf.Abs(zPos[i] - zCur), Mathf.Abs(xPos[i] - xCur1) + Mathf.Abs(zPos[i] - zCur1), Mathf.Abs(xPos[i] - xCur2) + Mathf.Abs(zPos[i] - zCur2), Mathf.Abs(xPos[i] - xCur3) + Mathf.Abs(zPos[i] - zCur3), Mathf.Abs(xPos[i] - xCurCollider) + Mathf.Abs(zPos[i] - zCurCollider));
            if (calc_dist <= dist)
            {
                if (!child[i].activeSelf)
                    child[i].SetActive(true);
            }
        }
    }
}
