/*
 * Builds a level scene at load time from text data and prefabs. Awake spawns and configures the
 * main train, then starts CreateObjs. CreateObjs reads the object placement file and instantiates
 * prefabs under grid cell parents named "XxZ" below the "objects" root. It then sets up seasonal
 * terrain materials, creates terrain tiles, colliders and water, and finally starts
 * CreateSemaphores. CreateSemaphores puts signals into the same cells and, in play mode, restores
 * a save if asked, resumes time and hides the progress panel. The shared slider fills 0 to 0.68
 * for objects, up from 0.68 for terrain, and 0.8 to 1 for semaphores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.Rendering;
using System.Globalization;
using UnityEngine.UI;

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor too. There it only finds the scene objects and
/// resets the slider before returning, so no train or loading coroutine starts outside play mode.
/// </summary>
[ExecuteInEditMode]
public class ObjectsGenerator : MonoBehaviour
{
    /// <summary>
    /// Static instance set in Awake and cleared in OnDestroy only while it still points to this
    /// component.
    /// </summary>
    public static ObjectsGenerator OG;
    /// <summary>
    /// Shared material for transparent-marked objects (leading "!") whose name contains "elrail".
    /// </summary>
    public Material material_for_metro_over_ground;
    /// <summary>
    /// Shared material for transparent-marked objects whose name contains "rail" or "switchesThree"
    /// but not "elrail".
    /// </summary>
    public Material material_for_objects_under_ground;
    /// <summary>
    /// Resources path of the train prefab instantiated in Awake. The Main_train_* values below are
    /// copied onto its MainTrain component there.
    /// </summary>
    public string Main_train_name;
    public int Main_train_color_version;
    public int Main_train_start_point;
    /// <summary>
    /// Arrays are reference types, so Awake hands the train this same array rather than a copy.
    /// </summary>
    public int[] Main_train_start_points = new int[1];
    public int Main_train_start_increment;
    public int Main_train_start_shift;
    /// <summary>
    /// Awake replaces this with -1 when realistic mode is off; otherwise the inspector value is
    /// kept.
    /// </summary>
    public float Yellow_speed_limit = 33f;
    /// <summary>
    /// Prefix of the coords, semaphore, terrain and water file names. It must end in a number after
    /// "level_", because CreateObjs parses that number to index the Levels texture list, e.g.
    /// "level_3" selects entry 2.
    /// </summary>
    public string Level_name;
    /// <summary>
    /// Season suffix such as "_summer", "_autumn", "_winter" or "_spring". It picks the tree
    /// material variant and the terrain texture set, and CreateObjs sets it to "_summer" when it is
    /// empty, but only after objects are placed.
    /// </summary>
    public string Material_sufix;
    /// <summary>
    /// Set to "_simple" when the simple terrain shader option is on, which selects the
    /// single-texture terrain material variants.
    /// </summary>
    string Material_sufix_simple;
    /// <summary>
    /// Root found by the name "objects". Its children are grid cells named "XxZ" that hold objects,
    /// terrain and water, and its DisableFarObjects component supplies the cell size.
    /// </summary>
    GameObject mainparent;
    float progress;
    /// <summary>
    /// Loading bar written by all three loaders.
    /// </summary>
    Slider slider;
    /// <summary>
    /// Progress panel that CreateSemaphores hides once loading ends in play mode.
    /// </summary>
    GameObject panel;
    public float derail_mult = 1f;

    public bool generate_objects_in_editor;
    public bool delete_objects_in_editor;

	/// <summary>
	/// MainTrain component of the train instance created in Awake.
	/// </summary>
	public MainTrain maintrain;
	private AudioListener audiolistener;
	/// <summary>
	/// Awake calls Destroy on an older instance before pointing OG at the new one. Destroy is
	/// deferred, so when the old component's OnDestroy runs, OG already differs from it and the new
	/// reference survives.
	/// </summary>
	void OnDestroy()
    {
        if (OG == this)
        {
            OG = null;
        }
    }

    /// <summary>
    /// Started at the end of CreateObjs, so it needs the cell parents to exist already. The
    /// Find(os).gameObject lookup below has no fallback and throws when a semaphore falls in a cell
    /// that received no object or terrain.
    /// </summary>
    IEnumerator CreateSemaphores() ///////// ==================== Создание семафоров ==================== ////////////
    {
        // First line is the entry count, used only for the progress bar. Each later line is
        // colon-separated: name, position, forward, up and scale, plus four integers at indexes 13
        // to 16 for light entries.
        string filename = Level_name + "_coords_semaphores.txt";
        string filepath = Path.Combine(Application.streamingAssetsPath, filename);
        StreamReader reader = new StreamReader(filepath);
        string stroka = reader.ReadLine();
        int obj_count = int.Parse(stroka);
        int count = 0;
        stroka = reader.ReadLine();
        string last_name = "";
        char[] razd = { ':' };
        GameObject obj = null;
        // Grid cell size in world units. It is read from the same component as in CreateObjs, so
        // semaphores land in the cells objects use.
        float unit = mainparent.GetComponent<DisableFarObjects>().unit;
        Vector3 position = Vector3.zero;
        Vector3 N = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 size = Vector3.zero;
        while (stroka != null)
        {
            count++;
            // Covers the last fifth of the bar; with 50 entries, entry 25 gives 0.8 + 0.5 * 0.2 =
            // 0.9.
            slider.value = 0.8f + ((float)count / (float)obj_count) * (0.2f);
            string[] masiv = stroka.Split(razd);
            string name = masiv[0];
            // A "*" name repeats the previous line's name, so runs of the same prefab store it
            // once; the first line must carry a real name.
            if (name == "*") { name = last_name; }
            last_name = name;
            // X of the position and of both direction vectors is negated while scale is not,
            // mirroring the data across the YZ plane. Every loader here applies the same flip.
            position.Set(-float.Parse(masiv[1], CultureInfo.InvariantCulture), float.Parse(masiv[2], CultureInfo.InvariantCulture), float.Parse(masiv[3], CultureInfo.InvariantCulture));
            N.Set(-float.Parse(masiv[4], CultureInfo.InvariantCulture), float.Parse(masiv[5], CultureInfo.InvariantCulture), float.Parse(masiv[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(masiv[7], CultureInfo.InvariantCulture), float.Parse(masiv[8], CultureInfo.InvariantCulture), float.Parse(masiv[9], CultureInfo.InvariantCulture));
            size.Set(float.Parse(masiv[10], CultureInfo.InvariantCulture), float.Parse(masiv[11], CultureInfo.InvariantCulture), float.Parse(masiv[12], CultureInfo.InvariantCulture));
            // N gives the facing direction exactly; up only fixes the roll around it.
            Quaternion rotation = Quaternion.LookRotation(N, up);
            bool semlight = false;
            // Any "_lights" name maps to one of four prefabs, chosen by realistic mode and by
            // whether the name contains "metro". The stored name matters only for the "_k" offset
            // and the "metro" test.
            if (name.Contains("_lights"))
            {
                if (controls.CTRL.realistic_mode_value)
                {
                    if (name == "semaphore_lights_k")
                    {
                        // Only the "k" light variant is raised 1.2 units, and only in realistic
                        // mode.
                        position.y += 1.2f;
                    }
                    if (name.Contains("metro"))
                    {
                        name = "semaphore_metro_lights_r";
                    }
                    else
                    {
                        name = "semaphore_lights_r";
                    }
                }
                else
                {
                    if (name.Contains("metro"))
                    {
                        name = "semaphore_metro_lights";
                    }
                    else
                    {
                        name = "semaphore_lights";
                    }
                }
                // Marks entries whose columns 13 to 16 are read below; other entries may omit
                // those columns.
                semlight = true;
            }
            if (name == "semaphore_stolb")
            {
                if (controls.CTRL.realistic_mode_value)
                    name = "semaphore_stolb_r";
            }
            // Cell key from the floored coordinates divided by the cell size. With unit 100, x =
            // -250 and z = 130 give floor(-2.5) = -3 and floor(1.3) = 1, so the key is "-3x1".
            // Whole floats convert without a decimal part.
            string os = Mathf.Floor(position.x / unit) + "x" + Mathf.Floor(position.z / unit);
            GameObject parentm = mainparent.transform.Find(os).gameObject;
            // A name with no matching prefab in Resources makes this instantiation throw.
            obj = Instantiate(Resources.Load(name), position, rotation, parentm.transform) as GameObject;
            obj.name = name;
            obj.transform.localScale = size;
            if (semlight)
            {
                // The semaphore component may sit on a child, hence the search in children. It
                // receives block, path, point and increment from columns 13 to 16.
                semaphore semdata = obj.GetComponentInChildren<semaphore>();
                semdata.block = int.Parse(masiv[13]);
                semdata.path = int.Parse(masiv[14]);
                semdata.point = int.Parse(masiv[15]);
                semdata.increment = int.Parse(masiv[16]);
            }
            obj.transform.SetParent(parentm.transform);
            stroka = reader.ReadLine(); //строка из файла с данными об объектах
            // Yields one frame every 100 entries so the loading bar can repaint.
            if (count % 100 == 0)
                yield return null;
        }
        reader.Close();
        // The finishing steps run only in play mode; in edit mode the coroutine ends after
        // placement.
        if (Application.isPlaying)
        {
            // Distance culling on this object is switched on only after every object, tile and
            // semaphore exists, so it starts with the full cell hierarchy.
            GetComponent<DisableFarObjects>().enabled = true ;
            yield return null;
            // When resuming a save, PreLoad runs first and Load runs one real second later. The
            // realtime wait is needed because Time.timeScale is still 0 here, and a scaled wait
            // would never end.
            if (controls.CTRL.loadedFromSave)
            {
                DataPersistenceManager.DPM.PreLoad();
                yield return new WaitForSecondsRealtime(1f);
                DataPersistenceManager.DPM.Load();
               
                // Two frames pass between Load and the reset and time restart below.
                yield return null;
                yield return null;
            }
            controls.CTRL.ResetElectricityTypeAndWaterTransparency();
            // Time was frozen in Awake. Resuming it here is what lets the scaled 0.1 second wait
            // below finish.
            Time.timeScale = 1f;
            yield return new WaitForSeconds(0.1f);
            if (Advertisment.AD)
            {
                Advertisment.AD.HideBanner();
            }
            // Hiding the panel, unpausing audio and enabling keyboard input end the loading phase;
            // audio resumes only when the effects volume exceeds 0.05.
            panel.SetActive(false);
            if (GameObject.Find("Interface Camera").GetComponent<controls>().fxvolume_value > 0.05f)
            { AudioListener.pause = false; }
            GameObject.Find("Interface Camera").GetComponent<controls>().keyboard_input_enabled = true;
        }
    }
    /// <summary>
    /// Started by Awake in play mode. It places every object line, then configures the shared
    /// terrain materials, then builds terrain tiles and water cell by cell, and finally starts
    /// CreateSemaphores, whose cell lookups depend on the cells created here.
    /// </summary>
    IEnumerator CreateObjs() ///////// ==================== Создание объектов ==================== ////////////
    {
        // Same line layout as the semaphore file. A name may carry markers: a leading "!" for
        // transparent, "tree!", and "obj!" with optional "m!" and "2UV!", followed by "|" and a
        // variant after the prefab name.
        string filename = Level_name + "_coords.txt";
        string filepath = Path.Combine(Application.streamingAssetsPath, filename);
        StreamReader reader = new StreamReader(filepath);
        string stroka = reader.ReadLine();
        // Holds the prefab name and the variant split at "|". It is refreshed only on "obj!"
        // lines, and read only when readtexdata is set for the same line.
        string[] objdata = new string[2];
        int obj_count = int.Parse(stroka);
        int count = 0;
        stroka = reader.ReadLine();
        string last_name = "";
        char[] razd = { ':' };
        char[] objrazd = { '|' };
        string[] masiv;
        GameObject obj = null;
        float unit = mainparent.GetComponent<DisableFarObjects>().unit;
        Vector3 position = Vector3.zero;
        Vector3 N = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 size = Vector3.zero;
        // Season-specific tree material such as "material/trees_winter", falling back to plain
        // "material/trees" when no such variant exists.
        Material treesmat = Resources.Load("material/trees" + Material_sufix, typeof(Material)) as Material;
        if (treesmat == null)
        { treesmat = Resources.Load("material/trees", typeof(Material)) as Material; }
        Material mat = Resources.Load("material/objects_tex_per_object", typeof(Material)) as Material;
        Material mat_trans = Resources.Load("material/objects_tex_per_object_transparent", typeof(Material)) as Material;
        Material mat_trans_low_RQ = Resources.Load("material/objects_tex_per_object_transparent_low_RQ", typeof(Material)) as Material;
        Material mat_metro = Resources.Load("material/objects_tex_per_object_metro", typeof(Material)) as Material;
        Material mat_2uv = Resources.Load("material/objects_tex_per_object_2UV", typeof(Material)) as Material;
        Material mat_trans_2uv = Resources.Load("material/objects_tex_per_object_transparent_2UV", typeof(Material)) as Material;
        Material mat_obj_skipped_by_z = Resources.Load("material/objects_skipped_by_depth", typeof(Material)) as Material;
        // One property block is reused for every road renderer. GetPropertyBlock refills it from
        // the target renderer before the texture is set.
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
        Renderer renderer;
        Texture texture;
        bool obj_enabled = true;
        // Counter appended to level crossing names so each is unique: "pereezd_2_paths_0",
        // "pereezd_2_paths_1", and so on.
        int pereezd_count = 0;
        while (stroka != null)
        {
            bool transparent = false;
            count++;
            // Objects fill the bar from 0 to 0.68; with 1000 entries, entry 500 gives 0.34.
            slider.value = ((float)count / (float)obj_count) * (0.68f);
            masiv = stroka.Split(razd);
            string name = masiv[0];
            if (name == "*") { name = last_name; }
            last_name = name;
            // The "!" is stripped only after last_name is stored, so a "*" line that follows also
            // inherits the transparent marker.
            if (name[0] == '!')
            {
                transparent = true;
                name = name.Substring(1);
            }
            position.Set(-float.Parse(masiv[1], CultureInfo.InvariantCulture), float.Parse(masiv[2], CultureInfo.InvariantCulture), float.Parse(masiv[3], CultureInfo.InvariantCulture));
            N.Set(-float.Parse(masiv[4], CultureInfo.InvariantCulture), float.Parse(masiv[5], CultureInfo.InvariantCulture), float.Parse(masiv[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(masiv[7], CultureInfo.InvariantCulture), float.Parse(masiv[8], CultureInfo.InvariantCulture), float.Parse(masiv[9], CultureInfo.InvariantCulture));
            size.Set(float.Parse(masiv[10], CultureInfo.InvariantCulture), float.Parse(masiv[11], CultureInfo.InvariantCulture), float.Parse(masiv[12], CultureInfo.InvariantCulture));
            Quaternion rotation = Quaternion.LookRotation(N, up);
            // Same cell key as in CreateSemaphores, but here a missing cell is created under the
            // root.
            string os = Mathf.Floor(position.x / unit) + "x" + Mathf.Floor(position.z / unit);
            Transform temp_pro = mainparent.transform.Find(os);
            GameObject parentm;
            if (temp_pro)
                parentm = temp_pro.gameObject;
            else
            {
                parentm = new GameObject(os);
                parentm.transform.SetParent(mainparent.transform);
            }
            obj_enabled = true;
            if (name.Contains("tree!"))
            {
                if (PlayerPrefs.GetInt("ShadowQuality") == 0 && count % 2==0)
                    obj_enabled = false;
                name = name.Replace("tree!", "");
            }
            bool texture_per_object_dop = false;
            bool texture_per_object_dop_2UV = false;
            bool readtexdata = false;
            // "obj!" lines use per-object textures: "m!" selects the metro material, "2UV!" the
            // two-UV material, and objdata[1] holds the variant. For example, "obj!m!wall_trans|2"
            // yields name "wall_trans" and objdata ["wall_trans", "2"].
            if (name.Contains("obj!"))
            {
                if (name.Contains("m!"))
                {
                    name = name.Replace("m!", "");
                    texture_per_object_dop = true;
                }
                if (name.Contains("2UV!"))
                {
                    name = name.Replace("2UV!", "");
                    texture_per_object_dop_2UV = true;
                }
                name = name.Replace("obj!", "");
                objdata = name.Split(objrazd);
                readtexdata = true;
                name = objdata[0];
            }                       
            // Dropped trees skip instantiation entirely; all remaining handling for the line sits
            // inside this block.
            if (obj_enabled)
            {
                obj = Instantiate(Resources.Load(name), position, rotation, parentm.transform) as GameObject;
                obj.name = name;
                obj.transform.localScale = size;
                // Only the first Renderer found in the hierarchy is configured below, apart from a
                // character's second child.
                renderer = obj.GetComponentInChildren<Renderer>();
                // For transparent-marked objects, rails get the two inspector materials;
                // everything else only stops casting shadows.
                if (transparent)
                {
                    if (name.Contains("elrail"))
                    {
                        renderer.sharedMaterial = material_for_metro_over_ground;
                    }
                    else if(name.Contains("rail") || name.Contains("switchesThree"))
                    {
                        renderer.sharedMaterial = material_for_objects_under_ground;
                    }
                    else
                    {
                        renderer.shadowCastingMode = ShadowCastingMode.Off;
                        if (name.Contains("character"))
                        {
                            // Character prefabs must carry a Renderer on child index 1, or this
                            // line throws.
                            obj.transform.GetChild(1).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                        }
                    }
                }
                // Swaps in the seasonal tree material only when a suffix was set. The "_summer"
                // default is assigned later, so an empty suffix keeps the prefab's own material.
                if (renderer.sharedMaterial.name == "trees")
                {
                    if (Material_sufix != "")
                        renderer.sharedMaterial = treesmat;
                }

				if (name == "pereezd_2_paths")
				{

					// Crossing lines must supply the controlled block number in column 13.
					obj.GetComponent<Pereezd>().controlled_block = int.Parse(masiv[13]);
					obj.name = obj.name + "_"+pereezd_count.ToString();
					pereezd_count++;
				}
				
				// With night mode off, lamp, "machta" and "perehod" prefabs must have a "Light"
				// child, which is disabled here. Depot prefabs are checked first, because they may
				// lack one.
				if (controls.CTRL.night_mode_value==0)
                {
                    if (name.Contains("Fonar") || name == "machta" || name == "perehod")
                        obj.transform.Find("Light").gameObject.SetActive(false);
                    if (name.Contains("depo") && obj.transform.Find("Light"))
                        obj.transform.Find("Light").gameObject.SetActive(false);
                }
                else
                {
                    // In night mode with z-depth quality 0, objects whose name contains "provod"
                    // or "elekto_rigel" switch to mat_obj_skipped_by_z.
                    if (controls.CTRL.z_depth_quality_value == 0)
                    {
                        if (obj.name.Contains("provod")|| obj.name.Contains("elekto_rigel"))
                        {
                            renderer.sharedMaterial = mat_obj_skipped_by_z;
                        }
                       
                    }
                }
                if (readtexdata)
                {
                    // Road objects keep their shared material and get "textures/road_v" plus the
                    // variant as a per-renderer texture. A missing texture leaves the prefab's
                    // texture in place.
                    if (name.Contains("road"))
                    {
                        texture = Resources.Load("textures/road_v" + objdata[1]) as Texture;
                        if (texture != null)
                        {
                            renderer.GetPropertyBlock(propBlock);
                            propBlock.SetTexture("_MainTex", texture);
                            renderer.SetPropertyBlock(propBlock);
                        }
                    }
                    else
                    {
                        // "_trans" objects get a transparent material and a
                        // TransparentObjectOpacity set from the renderer bounds. Its size is the
                        // larger horizontal extent minus 60, so bounds of 200 by 150 give 140.
                        // Names with "trotuar" then get min opacity 0.5 and the low_RQ material,
                        // overriding the choice above.
                        if (name.Contains("_trans"))
                        {
                            name = name.Replace("_trans", "");
                            if (texture_per_object_dop_2UV)
                                renderer.sharedMaterial = mat_trans_2uv;
                            else
                                renderer.sharedMaterial = mat_trans;
                            obj.AddComponent<TransparentObjectOpacity>();
                            obj.GetComponent<TransparentObjectOpacity>().pos = renderer.bounds.center;
                            obj.GetComponent<TransparentObjectOpacity>().size = Mathf.Max(renderer.bounds.size.x, renderer.bounds.size.z) - 60f;
                            if (name.Contains("trotuar"))
                            {
                                obj.GetComponent<TransparentObjectOpacity>().min_opacity = 0.5f;
                                renderer.sharedMaterial = mat_trans_low_RQ;
                            }
                        }
                        else //обычная объекта
                        {
                            // "2UV!" wins over "m!" when both markers are present.
                            if (texture_per_object_dop_2UV)
                                renderer.sharedMaterial = mat_2uv;
                            else if (texture_per_object_dop)
                                renderer.sharedMaterial = mat_metro;
                            else
                                renderer.sharedMaterial = mat;
                        }
                        // Per-object-textured objects cast no shadow unless "_dop" or "braker"
                        // turns it back on. Those two also set collider, which here only
                        // suppresses shadow_name.
                        renderer.shadowCastingMode = ShadowCastingMode.Off;
                        bool collider = false;
                        if (name.Contains("_dop"))
                        {
                            name = name.Replace("_dop", "");
                            renderer.shadowCastingMode = ShadowCastingMode.On;
                            collider = true;
                        }
                        if (name.Contains("braker"))
                        {
                            if (name.Contains("_one_side"))
                            {
                                name = name.Replace("_one_side", "");
                            }
                            renderer.shadowCastingMode = ShadowCastingMode.On;
                            collider = true;
                            if (name == "braker" || name == "braker_left" || name == "braker_right")
                            {
                                // "_one_side" is stripped first, so "braker_one_side" also reads a
                                // near point from the variant. All braker forms are then renamed
                                // "braker" and share that texture name.
                                obj.GetComponent<braker>().nearpoint = int.Parse(objdata[1]);
                                name = "braker";
                            }
                        }

                        // TexturePerObject gets the marker-free name, so "house_trans|3" gives
                        // texture "house". With shadows on, no collider flag and a variant
                        // present, shadow_name becomes "house_3direct_shadow".
                        obj.AddComponent<TexturePerObject>();
                        obj.GetComponent<TexturePerObject>().texture_name = name;
                        if (PlayerPrefs.GetInt("ShadowQuality") != 0 && !collider && objdata.Length > 1)
                        {
                            obj.GetComponent<TexturePerObject>().shadow_name = name + "_" + objdata[1] + "direct_shadow";
                        }
                    }
                }

            }
            stroka = reader.ReadLine(); //строка из файла с данными об объектах
            // Yields every 100 lines so the bar can repaint.
            if (count % 100 == 0)
                yield return null;
        }
        ///////// ==================== Текстуры местности ==================== ////////////
        Levels_textures temp = JsonUtility.FromJson<Levels_textures>(((TextAsset)Resources.Load("Levels")).text);
        // "level_3" gives index 2; a name without a number after "level_" throws here.
        int textures_pos = int.Parse(Level_name.Replace("level_", "")) - 1;
        // From here on the suffix is never empty, so the season switches below match when it is
        // one of the four names.
        if(Material_sufix=="")
        {
            Material_sufix = "_summer";
        }
        Material_sufix_simple = "";
        if (controls.CTRL.simple_terrain_shader_value)
        {
            Material_sufix_simple = "_simple";
        }
        // Shared terrain materials: mat for single-material tiles, mat_trans and mat_trans_no_z
        // for extra submeshes, and mat4 as the fourth slot of four-material tiles.
        mat = Resources.Load("material/MobileTerrain"+ Material_sufix_simple, typeof(Material)) as Material;
        Material mat4 = Resources.Load("material/train_for_zdepth", typeof(Material)) as Material;
        mat_trans = Resources.Load("material/MobileTerrainTransparent" + Material_sufix_simple, typeof(Material)) as Material;
        Material mat_trans_no_z = Resources.Load("material/MobileTerrainNoZWrite" + Material_sufix_simple, typeof(Material)) as Material;
        // With metro on the map, the no-Z-write material is the simple variant and transparent
        // terrain is queued at 2500 with distance 110 and alpha 1. Otherwise its "Always" pass is
        // off and it is queued at 3500 with distance 20 and alpha 2.
        if (PathAnalizer.PA.metroOnMap)
        {
            mat_trans_no_z = Resources.Load("material/MobileTerrainNoZWrite_simple", typeof(Material)) as Material;
            mat_trans.SetFloat("_DistanceMultiplier",110f);
            mat_trans.SetFloat("_AlphaMultiplier", 1f);
            mat_trans.renderQueue = 2500;
        }
        else
        {
            mat_trans.SetShaderPassEnabled("Always", false);
            mat_trans.SetFloat("_DistanceMultiplier", 20f);
            mat_trans.SetFloat("_AlphaMultiplier", 2f);
            mat_trans.renderQueue = 3500;
        }
        // Slot order for multi-material tiles: opaque, transparent, no-Z-write, then the train
        // depth material for four-slot tiles.
        Material[] mats = new Material[3];
        Material[] mats4 = new Material[4];
        mats[0] = mat;
        mats[1] = mat_trans;
        mats[2] = mat_trans_no_z;
        mats4[0] = mat;
        mats4[1] = mat_trans;
        mats4[2] = mat_trans_no_z;
        mats4[3] = mat4;
        // Camera control gets the transparent terrain material as its first entry.
        controls.CTRL.cameracontrol.transparentMaterial[0] = mats[1];
        controls.CTRL.cameracontrol.transparentMaterialSet = 1;
        // Full shader: four layers, _MainTex, _MainTexG, _MainTexB and _MainTexA, take entries 0
        // to 3 of the season's list. Each layer is tiled uniformly by its matching tile value, so
        // a tile of 40 gives scale (40, 40).
        if (Material_sufix_simple == "")
        {
            switch (Material_sufix)
            {
                case "_summer":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[0], temp.level_textures[textures_pos].summer_texture_tile[0]));

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[1]));
                    mat.SetTextureScale("_MainTexG", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[1], temp.level_textures[textures_pos].summer_texture_tile[1]));

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[2]));
                    mat.SetTextureScale("_MainTexB", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[2], temp.level_textures[textures_pos].summer_texture_tile[2]));

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[3]));
                    mat.SetTextureScale("_MainTexA", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[3], temp.level_textures[textures_pos].summer_texture_tile[3]));
                    break;
                case "_autumn":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[0], temp.level_textures[textures_pos].autumn_texture_tile[0]));

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[1]));
                    mat.SetTextureScale("_MainTexG", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[1], temp.level_textures[textures_pos].autumn_texture_tile[1]));

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[2]));
                    mat.SetTextureScale("_MainTexB", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[2], temp.level_textures[textures_pos].autumn_texture_tile[2]));

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[3]));
                    mat.SetTextureScale("_MainTexA", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[3], temp.level_textures[textures_pos].autumn_texture_tile[3]));
                    break;
                case "_winter":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[0], temp.level_textures[textures_pos].winter_texture_tile[0]));

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[1]));
                    mat.SetTextureScale("_MainTexG", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[1], temp.level_textures[textures_pos].winter_texture_tile[1]));

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[2]));
                    mat.SetTextureScale("_MainTexB", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[2], temp.level_textures[textures_pos].winter_texture_tile[2]));

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[3]));
                    mat.SetTextureScale("_MainTexA", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[3], temp.level_textures[textures_pos].winter_texture_tile[3]));
                    break;
                case "_spring":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[0], temp.level_textures[textures_pos].spring_texture_tile[0]));

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[1]));
                    mat.SetTextureScale("_MainTexG", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[1], temp.level_textures[textures_pos].spring_texture_tile[1]));

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[2]));
                    mat.SetTextureScale("_MainTexB", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[2], temp.level_textures[textures_pos].spring_texture_tile[2]));

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[3]));
                    mat.SetTextureScale("_MainTexA", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[3], temp.level_textures[textures_pos].spring_texture_tile[3]));

                    break;
            }

            // The transparent terrain copies all four layers and scales from the opaque material.
            mat_trans.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_trans.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

            mat_trans.SetTexture("_MainTexG", mat.GetTexture("_MainTexG"));
            mat_trans.SetTextureScale("_MainTexG", mat.GetTextureScale("_MainTexG"));

            mat_trans.SetTexture("_MainTexB", mat.GetTexture("_MainTexB"));
            mat_trans.SetTextureScale("_MainTexB", mat.GetTextureScale("_MainTexB"));

            mat_trans.SetTexture("_MainTexA", mat.GetTexture("_MainTexA"));
            mat_trans.SetTextureScale("_MainTexA", mat.GetTextureScale("_MainTexA"));
            // With metro on the map, the no-Z-write material takes its own texture from entry 4 on
            // _MainTex only, so each season's list then needs five entries. Otherwise it mirrors
            // the opaque material's four layers.
            if (PathAnalizer.PA.metroOnMap)
            {
                switch (Material_sufix)
                {
                    case "_summer":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[4], temp.level_textures[textures_pos].summer_texture_tile[4]));
                        break;
                    case "_autumn":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[4], temp.level_textures[textures_pos].autumn_texture_tile[4]));
                        break;
                    case "_winter":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[4], temp.level_textures[textures_pos].winter_texture_tile[4]));
                        break;
                    case "_spring":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[4], temp.level_textures[textures_pos].spring_texture_tile[4]));
                        break;
                }
            }


            else
            {
                mat_trans_no_z.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
                mat_trans_no_z.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

                mat_trans_no_z.SetTexture("_MainTexG", mat.GetTexture("_MainTexG"));
                mat_trans_no_z.SetTextureScale("_MainTexG", mat.GetTextureScale("_MainTexG"));

                mat_trans_no_z.SetTexture("_MainTexB", mat.GetTexture("_MainTexB"));
                mat_trans_no_z.SetTextureScale("_MainTexB", mat.GetTextureScale("_MainTexB"));

                mat_trans_no_z.SetTexture("_MainTexA", mat.GetTexture("_MainTexA"));
                mat_trans_no_z.SetTextureScale("_MainTexA", mat.GetTextureScale("_MainTexA"));
            }
        }
        else
        {
            // Simple shader: only _MainTex is set from entry 0, then copied to both other
            // materials.
            switch (Material_sufix)
            {
                case "_summer":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[0], temp.level_textures[textures_pos].summer_texture_tile[0]));
                    break;
                case "_autumn":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[0], temp.level_textures[textures_pos].autumn_texture_tile[0]));
                    break;
                case "_winter":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[0], temp.level_textures[textures_pos].winter_texture_tile[0]));
                    break;
                case "_spring":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[0]));
                    mat.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[0], temp.level_textures[textures_pos].spring_texture_tile[0]));
                    break;
            }

            mat_trans.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_trans.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

            mat_trans_no_z.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_trans_no_z.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));
            // With metro on the map, entry 4 overrides the no-Z-write texture copied just above.
            if (PathAnalizer.PA.metroOnMap)
            {
                switch (Material_sufix)
                {
                    case "_summer":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].summer_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].summer_texture_tile[4], temp.level_textures[textures_pos].summer_texture_tile[4]));
                        break;
                    case "_autumn":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].autumn_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].autumn_texture_tile[4], temp.level_textures[textures_pos].autumn_texture_tile[4]));
                        break;
                    case "_winter":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].winter_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].winter_texture_tile[4], temp.level_textures[textures_pos].winter_texture_tile[4]));
                        break;
                    case "_spring":
                        mat_trans_no_z.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + temp.level_textures[textures_pos].spring_texture[4]));
                        mat_trans_no_z.SetTextureScale("_MainTex", new Vector2(temp.level_textures[textures_pos].spring_texture_tile[4], temp.level_textures[textures_pos].spring_texture_tile[4]));
                        break;
                }
            }
        }

        ///////// ==================== Создание земли ==================== ////////////
        stroka = Resources.Load<TextAsset>("terrain/" + Level_name + "_terrain").text;
        masiv = stroka.Split(razd);
        int xmin = int.Parse(masiv[0]);
        int xmax = int.Parse(masiv[1]);
        int zmin = int.Parse(masiv[2]);
        int zmax = int.Parse(masiv[3]);
        stroka = "";
        // The water table is optional. Without it, stroka stays empty, no Water component is
        // added, and IndexOf below finds no entries.
        TextAsset water_Text = Resources.Load<TextAsset>("terrain/" + Level_name + "_water");
        GameObject water_prefab = Resources.Load("water") as GameObject;
        Material waterMaterial = null;
        if (water_Text != null)
        {
            stroka = water_Text.text;
            // The water prefab's shared material is changed in place, so water objects using it
            // see these values; its queue is 2999 with metro and 2001 otherwise.
            waterMaterial = water_prefab.GetComponent<Renderer>().sharedMaterial;
            if (PathAnalizer.PA.metroOnMap)
            {
                waterMaterial.renderQueue = 2999;
            }
            else
            {
                waterMaterial.renderQueue = 2001;
            }
            waterMaterial.SetFloat("_Opacity", 0.65f);
            waterMaterial.SetFloat("_BumpOpacity", 2f);
            waterMaterial.SetFloat("_ZWrite", 1f);
            mainparent.AddComponent<Water>();
            mainparent.GetComponent<Water>().mat = waterMaterial;
            controls.CTRL.cameracontrol.waterMaterial = waterMaterial;
        }
        count = 0;
        // Inclusive loops: xmin 0, xmax 2, zmin 0, zmax 1 probe six tiles, and missing tiles are
        // skipped.
        for (int x = xmin; x <= xmax; x++)
        {
            for (int z = zmin; z <= zmax; z++)
            {
                string name = "terrain/" + Level_name + "/terrain" + x + "x" + z;
                bool multiple_Materials = false;
                // A tile named "terrainXxZ" gets one material, while the "trnt" variant marks a
                // tile with several submeshes.
                obj = Resources.Load(name) as GameObject;
                if (!obj)
                {
                    obj = Resources.Load(name + "trnt") as GameObject;
                    multiple_Materials = true;
                }
                if (obj) //если есть такая земля 
                {
                    GameObject tile = Instantiate(obj);
                    // Stripping "(Clone)", "trnt" and "terrain" leaves the cell key, so
                    // "terrain3x-2trnt(Clone)" becomes "3x-2", the key objects use.
                    tile.name = tile.name.Replace("(Clone)", string.Empty);
                    tile.name = tile.name.Replace("trnt", string.Empty);
                    string os = tile.name.Replace("terrain", string.Empty);
                    Transform temp_pro = mainparent.transform.Find(os);
                    GameObject parentm;
                    if (temp_pro)
                        parentm = temp_pro.gameObject;
                    else
                    {
                        parentm = new GameObject(os);
                        parentm.transform.SetParent(mainparent.transform);
                    }
                    tile.tag = "terrain";
                    tile.transform.SetParent(parentm.transform);
                    renderer = tile.GetComponentInChildren<Renderer>();

                    if (multiple_Materials)
                    {
                        // Checks run in the order 4, 3, 1, and each assignment keeps the array
                        // length, so at most one applies; a two-material tile keeps its prefab
                        // materials.
                        if (renderer.sharedMaterials.Length == 4)
                            renderer.sharedMaterials = mats4;
                        if (renderer.sharedMaterials.Length == 3)
                            renderer.sharedMaterials = mats;
                        if (renderer.sharedMaterials.Length == 1)
                            renderer.sharedMaterial = mat;
                    }
                    else
                    {
                        renderer.sharedMaterial = mat;
                    }
                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                    //////////////земля коллайдер/////////////////////

                    name = "terrain/" + Level_name + "/terrain_collider" + x + "x" + z;
                    // The collider tile is hidden, static, tagged "terrain" and on Ignore Raycast,
                    // and it stays at the scene root rather than in the cell.
                    obj = Resources.Load(name) as GameObject;
                    if (obj)
                    {
                        obj = Instantiate(obj);
                        obj.GetComponent<Renderer>().enabled = false;
                        obj.isStatic = true;
                        obj.tag = "terrain";
                        obj.layer = LayerMask.NameToLayer("Ignore Raycast");
                    }
                    // The terrain tile becomes the cell's first child and the water below becomes
                    // the second.
                    tile.transform.SetSiblingIndex(0);
                    parentm.AddComponent<TileEnable>();

                    //////////////вода /////////////////////
                    name = "!" + x + "x" + z + ":";
                    obj = null;
                    int posvoda = stroka.IndexOf(name);
                    if (posvoda != -1)
                    {
                        int end = stroka.IndexOf("\n", posvoda);
                        masiv = stroka.Substring(posvoda, end - posvoda).Split(razd);
                        // A per-tile water mesh keeps its prefab position and takes the shared
                        // water material. Otherwise the generic water prefab is centred in the
                        // cell at the entry's height: unit 100, x 2, z -1 give (250, h, -50).
                        obj = Resources.Load("terrain/" + Level_name + "/water" + x + "x" + z) as GameObject;
                        if(obj)
                        {
                            obj = Instantiate(obj);
                            renderer = obj.GetComponent<Renderer>();
                            renderer.shadowCastingMode = ShadowCastingMode.Off;
                            renderer.sharedMaterial = waterMaterial;
                        }
                        else
                        {
                            obj = Instantiate(water_prefab);                            
                            position = new Vector3((unit * x) + (unit * 0.5f), float.Parse(masiv[1], CultureInfo.InvariantCulture), (unit * z) + (unit * 0.5f));
                            obj.transform.position = position;
                        }
                        obj.name = "water_" + name;        
                        obj.transform.SetParent(parentm.transform);
                        obj.transform.SetSiblingIndex(1);

                    }
                }
                count++;
                slider.value = 0.68f + (float)count / ((float)(zmax - zmin) * (float)(xmax - xmin)) * 0.12f;
                // The frame break depends on z being a multiple of 20, not on how many tiles were
                // loaded.
                if (z % 20 == 0)
                    yield return null;
            }
        }
        reader.Close();
        // Semaphores start only after every object and terrain cell exists.
        StartCoroutine(CreateSemaphores());

    }
    /// <summary>
    /// JsonUtility reads an object rather than a top-level array, so the Levels asset wraps the
    /// per-level list in the "level_textures" field, in level order.
    /// </summary>
    [Serializable]
    public class Levels_textures
    {
        public Level_textures[] level_textures;
    }
    /// <summary>
    /// Per-level terrain textures for each season. Entries 0 to 3 are the four terrain layers and
    /// entry 4 is the metro no-Z-write texture; the tile arrays hold the matching uniform scales.
    /// </summary>
    [Serializable]
    public class Level_textures
    {
        public string[] summer_texture;
        public int[] summer_texture_tile;
        public string[] autumn_texture;
        public int[] autumn_texture_tile;
        public string[] winter_texture;
        public int[] winter_texture_tile;
        public string[] spring_texture;
        public int[] spring_texture_tile;
    }
    /// <summary>
    /// Replaces any previous instance and, in play mode, freezes time, spawns the main train and
    /// starts the load chain.
    /// </summary>
    void Awake()
    {
        if (OG != null)
        {
            Destroy(OG);
            OG = this;
        }
        else
        {
            OG = this;
        }
        // Turns off Unity logging for the session.
        Debug.unityLogger.logEnabled = false;
        // Caps the frame rate at the display refresh rate, truncated to a whole number, so 59.94
        // becomes 59.
        Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
        mainparent = GameObject.Find("objects");
        panel = GameObject.Find("Panel_Progress");
        // "objects", "Panel_Progress" and "Slider_Progress" must exist by name in edit mode too;
        // the slider must carry a Slider component, or this throws.
        slider = GameObject.Find("Slider_Progress").GetComponent<Slider>();
        slider.value = 0f;
        if (!Application.isPlaying)
            return;
        // Time stays frozen until CreateSemaphores finishes loading.
        Time.timeScale = 0f;
        if (!controls.CTRL.realistic_mode_value)
            Yellow_speed_limit = -1f;
		// The train is created before any scenery, with its start data taken from the inspector
		// fields.
		GameObject obj = Instantiate(Resources.Load(Main_train_name)) as GameObject;
		obj.name = "train";
		maintrain = obj.GetComponent<MainTrain>();
		maintrain.texture_version = Main_train_color_version;
		maintrain.base_train = true;
		maintrain.GetComponent<FreeTrain>().base_train = true;
		maintrain.start_cur = Main_train_start_point;
		maintrain.start_points = Main_train_start_points;
		maintrain.start_increment = Main_train_start_increment;
		maintrain.start_speed = Main_train_start_shift;
		// Begins CreateObjs, which ends by starting CreateSemaphores.
		StartCoroutine(CreateObjs());
    }
    private void Update()
    {
    }
    /// <summary>
    /// Synchronous variant with no progress bar, materials, terrain or water. Lines whose name
    /// contains "tree!", "obj!" or "elekto" are skipped, and every "!" is stripped from the rest,
    /// so transparency markers are lost. Semaphores are then placed from their own file.
    /// </summary>
    private void CreateObjsEditor()
    {
        string filename = Level_name + "_coords.txt";
        StreamReader reader = new StreamReader(Application.streamingAssetsPath + "/" + filename);
        string stroka = reader.ReadLine();
        int obj_count = int.Parse(stroka);
        int count = 0;
        stroka = reader.ReadLine();
        string last_name = "";
        char[] razd = { ':' };
        char[] objrazd = { '|' };
        GameObject obj = null;
        float unit = mainparent.GetComponent<DisableFarObjects>().unit;
        Vector3 position = Vector3.zero;
        Vector3 N = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 size = Vector3.zero;
        string[] objdata = new string[2];
        while (stroka != null)
        {
            count++;
            string[] masiv = stroka.Split(razd);
            string name = masiv[0];
            if (name == "*") { name = last_name; }
            last_name = name;
            position.Set(-float.Parse(masiv[1], CultureInfo.InvariantCulture), float.Parse(masiv[2], CultureInfo.InvariantCulture), float.Parse(masiv[3], CultureInfo.InvariantCulture));
            N.Set(-float.Parse(masiv[4], CultureInfo.InvariantCulture), float.Parse(masiv[5], CultureInfo.InvariantCulture), float.Parse(masiv[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(masiv[7], CultureInfo.InvariantCulture), float.Parse(masiv[8], CultureInfo.InvariantCulture), float.Parse(masiv[9], CultureInfo.InvariantCulture));
            size.Set(float.Parse(masiv[10], CultureInfo.InvariantCulture), float.Parse(masiv[11], CultureInfo.InvariantCulture), float.Parse(masiv[12], CultureInfo.InvariantCulture));
            Quaternion rotation = Quaternion.LookRotation(N, up);
            string os = Mathf.Floor(position.x / unit) + "x" + Mathf.Floor(position.z / unit);
            Transform temp_pro = mainparent.transform.Find(os);
            GameObject parentm;
            if (temp_pro)
                parentm = temp_pro.gameObject;
            else
            {
                parentm = new GameObject(os);
                parentm.transform.SetParent(mainparent.transform);
            }
            bool skip = false;
            if (name.Contains("tree!"))
            {
                name = name.Replace("tree!", "");
                skip = true;
            }
            if (name.Contains("obj!"))
            {
                name = name.Replace("obj!", "");
                name = name.Split(objrazd)[0];
                skip = true;
            }
            if (name.Contains("elekto"))
            {
                skip = true;
            }
            if (!skip)
            {
                // Removes every "!" in the name, not only the leading one.
                name = name.Replace("!", "");
                obj = Instantiate(Resources.Load(name), position, rotation, parentm.transform) as GameObject;
                obj.name = name;
                obj.transform.localScale = size;
            }
            stroka = reader.ReadLine(); //строка из файла с данными об объектах

        }
        reader.Close();

        filename = Level_name + "_coords_semaphores.txt";
        reader = new StreamReader(Application.streamingAssetsPath + "/" + filename);
        stroka = reader.ReadLine();
        obj_count = int.Parse(stroka);
        count = 0;
        stroka = reader.ReadLine();
        last_name = "";
        obj = null;
        unit = mainparent.GetComponent<DisableFarObjects>().unit;
        while (stroka != null)
        {
            count++;
            string[] masiv = stroka.Split(razd);
            string name = masiv[0];
            if (name == "*") { name = last_name; }
            last_name = name;
            position.Set(-float.Parse(masiv[1], CultureInfo.InvariantCulture), float.Parse(masiv[2], CultureInfo.InvariantCulture), float.Parse(masiv[3], CultureInfo.InvariantCulture));
            N.Set(-float.Parse(masiv[4], CultureInfo.InvariantCulture), float.Parse(masiv[5], CultureInfo.InvariantCulture), float.Parse(masiv[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(masiv[7], CultureInfo.InvariantCulture), float.Parse(masiv[8], CultureInfo.InvariantCulture), float.Parse(masiv[9], CultureInfo.InvariantCulture));
            size.Set(float.Parse(masiv[10], CultureInfo.InvariantCulture), float.Parse(masiv[11], CultureInfo.InvariantCulture), float.Parse(masiv[12], CultureInfo.InvariantCulture));
            Quaternion rotation = Quaternion.LookRotation(N, up);
            string os = Mathf.Floor(position.x / unit).ToString() + "x" + Mathf.Floor(position.z / unit).ToString();
            Transform temp_pro = mainparent.transform.Find(os);
            GameObject parentm;
            if (temp_pro)
                parentm = temp_pro.gameObject;
            else
            {
                parentm = new GameObject(os);
                parentm.transform.SetParent(mainparent.transform);
            }
            // Unlike CreateSemaphores, names are used as stored, with no realistic-mode mapping,
            // and only "semaphore_lights" gets block data.
            obj = Instantiate( Resources.Load(name), position, rotation, parentm.transform ) as GameObject;
            obj.name = name;
            obj.transform.localScale = size;
            if (name == "semaphore_lights")
            {
                semaphore semdata = obj.GetComponentInChildren<semaphore>();
                semdata.block = int.Parse(masiv[13]);
                semdata.path = int.Parse(masiv[14]);
                semdata.point = int.Parse(masiv[15]);
                semdata.increment = int.Parse(masiv[16]);
            }
            obj.transform.SetParent(parentm.transform);
            stroka = reader.ReadLine();
        }
        reader.Close();
    }

}
