/*
 * Places a decorative train, built from this object's child wagons, on a menu track and gives
 * their renderers textures. Start takes the point arrays of the PathAnalizerForMenu on the "path"
 * object and fills the ring buffer points_passed with the points lying behind the start point. It
 * then walks backwards through that buffer with axis_pos to set each wagon's position and rotation
 * from its axle offsets, and ends with CoupleActionWithWagon. set_texture is a coroutine that
 * turns each renderer's parent name into a texture name and loads it from Resources or
 * Addressables, depending on the version number. axis_pos keeps its place in
 * points_passed_wagon_cur between calls, so wagons must be placed front to back in one pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class FreeTrainForMenu : MonoBehaviour
{

    /// <summary>
    /// Gap between wagons. It is added between one wagon's third_axis and the next wagon's
    /// first_axis in Start, and once for every wagon, the last one too, in calculate_train_length.
    /// </summary>
    public float between_wagon_distance = 0.4f;
    private PathAnalizerForMenu pathanalizer;
    private Vector3[] points;
    private int[] prev_point;
    private int[] next_point;


    /// <summary>
    /// Ring size. points_passed and points_passed_increment get 102 slots, indices 0..101. A
    /// forward step wraps from 101 to 0 and a backward step wraps from 0 to 101.
    /// </summary>
    private static int points_passed_count = 100;
    //точки из PathAnalizer, пройденные поездом
    [System.NonSerialized]
    public int[] points_passed = new int[points_passed_count + 2]; //внешний край имеет на 1 больше элемента в массиве
    /// <summary>
    /// Direction value stored beside each passed point. It is written in the same slot as the
    /// point.
    /// </summary>
    [System.NonSerialized]
    public int[] points_passed_increment = new int[points_passed_count + 2];
    /// <summary>
    /// Index of the newest ring slot. It starts at 101, the last slot, so the first forward step
    /// wraps to 0.
    /// </summary>
    [System.NonSerialized]
    public int points_passed_cur = points_passed_count + 1;
    /// <summary>
    /// Start overwrites this with the number of child transforms. Every per-wagon array is sized by
    /// it, and wagon i is child i.
    /// </summary>
    public int Real_wagon_count; //кол-во для определения пределов массива, т.е. на 1 меньше
    /// <summary>
    /// Offset from the previous reference point back to wagon i's position. For wagon 0 this is its
    /// own first_axis. For later wagons it is the previous wagon's third_axis plus this wagon's
    /// first_axis plus between_wagon_distance.
    /// </summary>
    [System.NonSerialized]
    public float[] first_axis_distance;
    /// <summary>
    /// Offset from wagon i's position back to its rear reference point, which is the wagon's
    /// second_axis.
    /// </summary>
    [System.NonSerialized]
    public float[] second_axis_distance;
    /// <summary>
    /// Rigidbody of child i, filled in Start. Its transform is moved and rotated directly.
    /// </summary>
    [System.NonSerialized]
    public Rigidbody[] wagon;

    /// <summary>
    /// TrainCollisionMain of each wagon. It supplies the three axle offsets and takes the coupling
    /// calls.
    /// </summary>
    [System.NonSerialized]
    public TrainCollisionMain[] wagon_tc;

    /// <summary>
    /// The last wagon's third_axis. It is applied once more after the placement loop to carry
    /// axis_P to the tail.
    /// </summary>
    public float last_axis_distance;
    /// <summary>
    /// Ring index where axis_pos starts its backward search. An interpolating call leaves it on the
    /// slot where it stopped, so the next wagon's search continues from there.
    /// </summary>
    public int points_passed_wagon_cur;
    /// <summary>
    /// Path point index the head is heading for. Start sets it to the analyzer's Start_Point.
    /// </summary>
    public int cur;
    /// <summary>
    /// Path point stored in the slot where the final axis_pos call in Start stopped.
    /// </summary>
    public int last_cur;
    /// <summary>
    /// Ring slot of the first point found at or beyond the requested distance in the latest
    /// axis_pos call.
    /// </summary>
    public int sec_point;
    /// <summary>
    /// Slot one forward step from sec_point. It is the last point checked that was still inside the
    /// distance.
    /// </summary>
    public int sec_point_next;
    /// <summary>
    /// Direction passed to the path analyzer. Start sets it to 1.
    /// </summary>
    public int increment;
    public Vector3 pos;
    public Vector3 ret_pos;
    /// <summary>
    /// Running reference point while the wagons are placed, moving from the head toward the tail.
    /// </summary>
    private Vector3 axis_P;
    private Vector3 pos_temp;
    /// <summary>
    /// Step length for first_axis_pos. Nothing in this class assigns it, so it stays 0.
    /// </summary>
    private float calc_speed;
    /// <summary>
    /// Version passed to the most recent set_texture call.
    /// </summary>
    public int texture_version;

    /// <summary>
    /// метод, устанавливающий тексктуру в зависимости от входных параметров.
    /// В методе реализована идея следования за родительскими объектами, где устанавливается имя текстуры
    /// </summary>
    /// <param name="version_num"> версия вагона 
    /// (если 0 - стандартная версия; 
    /// если отрицательно - ищет случайную версию в нужном диапазоне;
    /// если положительно - ищет нужную версию в папке) </param>
    /// <returns></returns>
    public IEnumerator set_texture(int version_num)
    {
        // On the main_menu scene, the free-play panel's load indicator is hidden first. It is
        // shown again only when an Addressables load is actually started.
        if (SceneManager.GetActiveScene().name == "main_menu")
        {
            GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().HideLoadIndicator();
        }

        
        // Two frames pass before any renderer is touched.
        yield return null;
        yield return null;
        texture_version = version_num;
        bool loadIndicatorShowed = false;
        // The parameterless GetComponentsInChildren skips renderers on inactive objects. One
        // property block is reused for every renderer.
        Renderer[] rend = GetComponentsInChildren<Renderer>();
        MaterialPropertyBlock propBlock =  new MaterialPropertyBlock();
        string path = "textures\\trains\\";
        string pathAddressables = "Assets/Addressables/trains/";
        // For a negative version one random version is drawn up front. Integer Random.Range
        // excludes its maximum, so a version of -3 gives 1, 2 or 3.
        int rnd_version = 0;
        // Lets only the first passenger renderer draw a new random version.
        bool passenger_to_change_version = true;
        if (texture_version < 0)
        {
            rnd_version = Random.Range(1, -texture_version + 1);
        }
        
        for (int i = 0; i < rend.Length; i++)
        {
            Texture texture = null;
            string fullname = "";
            // The texture name comes from the parent object's name, not the renderer's own, except
            // for the door case below.
            string name = rend[i].transform.parent.name;
            if (name.Contains("hull") || rend[i].name.Contains("hull"))
            {
                // Hull renderers are hidden and get no texture.
                rend[i].gameObject.SetActive(false);
            }
            else
            {
                if (name.Contains(" "))
                {
                    // Everything from the first space onward is cut off. For example,
                    // "r2_pantograf (1)" becomes "r2_pantograf".
                    name = name.Substring(0, name.IndexOf(" "));
                }
                
                //Тоже для некоторых совпадающих имен
                if (name == "sr3low_r2_pantograf" || name == "sr3_r2_pantograf")
                {
                    name = "r2_pantograf";
                }
                //Некоторые имена имели неправильное написание, они не менялись вместе с тексктурой и многие неправильные написания тяжело было отследисть.
                //Однако, ошибки по типу "telejka" > "telegka" > "boxes" выявлялись путем создания шаблонов.
                //Т.е. была возможность отследить, какие объекты меняются, а какие не меняются из перечисленных в iteminfo
                if (name.Contains("_base"))
                {
                    // Every "base" in the name becomes "telejka", so "chs2t_base" becomes
                    // "chs2t_telejka". The result then goes through the bogie rules below.
                    name = name.Replace("base", "telejka");
                }
                // Bogie variants of the same series collapse to one texture name each.
                if(name.Contains("telegka") || name.Contains("telejka"))
                {
                    if (name.Contains("d1_telegka"))
                    {
                        name = "d1_telejka";
                    }
                    if (name.Contains("2te116_telejka"))
                    {
                        name = "2te116_telejka";
                    }
                    if (name.Contains("2te121_telejka"))
                    {
                        name = "2te121_telejka";
                    }
                    if (name.Contains("2te10m_telegka"))
                    {
                        name = "2et10m_telejka";
                    }
                    if (name.Contains("rshp48_telejka"))
                    {
                        name = "rshp48_telejka";
                    }
                }
                if (name.Contains("chs2t_boxes"))
                {
                    name = "chs2t_telejka";
                }
                // Every s68 part except the coal ones shares the "parovoz_s68" texture.
                if (name.Contains("parovoz_s68") && !name.Contains("coal"))
                {
                    name = "parovoz_s68";
                }
                // Lids and couplers use the texture of the part they belong to, found by removing
                // the suffix.
                if (name.Contains("krishka")) 
                { 
                    name = name.Replace("_krishka", "");
                }
                if (name.Contains("scepka"))
                {
                    name = name.Replace("_scepka", "");
                }
                if (name.Contains("dgku5"))
                {
                    name = "dgku5";
                }
                //Двери
                if (rend[i].transform.name.Contains("dver"))
                {
                    // Door renderers take their name from the first child of the ancestor three
                    // levels up, or two levels up when that child is named "parent". The checks
                    // below stop at the first match, so "red" beats "r200" and "r2t" beats plain
                    // "r2".
                    bool dver_naiden = false;
                    //Сперва определяем, какой объект у нас указывает на родительскую папку, в которой и хранится необходимая текстура
                    name = rend[i].transform.parent.parent.parent.GetChild(0).name;
                    //На всякий случай еще новый слой, там родительский объект не имеет имя родителя, а просто parent. и родительская папка уже выше
                    if (name == "parent")
                    {
                        name = rend[i].transform.parent.parent.GetChild(0).name;
                    }
                    //Замена имен, которые общие для разных папок
                    if (name.Contains("red"))
                    {
                        name = "r200_dveri_red";
                        dver_naiden = true;
                    }
                    if (name.Contains("r200") && !dver_naiden)
                    {
                        name = "r200_dveri";
                        dver_naiden = true;
                    }
                    if (name.Contains("d1") && !dver_naiden)
                    {
                        name = "d1_golovnoi";
                        dver_naiden = true;
                    }
                    if (name.Contains("r2") && !dver_naiden)
                    {
                        if (name.Contains("r2t"))
                        {
                            name = "r2t_doors";
                        }
                        else
                        {
                            name = "r2_doors";
                        }
                        dver_naiden = true;
                    }
                    if (name.Contains("ed4m") && !dver_naiden)
                    {
                        name = "ed4m_doors";
                        dver_naiden = true;
                    }
                    if (name.Contains("sr3") && !dver_naiden)
                    {
                        name = "sr3_dveri";
                        dver_naiden = true;
                    }
                    if (name.Contains("dr1") && !dver_naiden)
                    {
                        name = "dr1_pricepnoi";
                        dver_naiden = true;
                    }
                }
                //Для отсеивания сцепки грузовых
                if (name.Contains("vagon_platforma") && name.Contains("vagon_platforma_kontener"))
                {
                    // Only names containing "vagon_platforma_kontener" get here. Random.value
                    // above 0.75, about one time in four, hides the whole parent object. This
                    // renderer still receives its texture below.
                    if (Random.value > 0.75f)
                    {
                        rend[i].transform.parent.gameObject.SetActive(false);
                    }
                }
                //В сведении случайных версий, проверяем объекты, где могут быть несколько версий в папках, которые выбираются рандомно 
                if (texture_version < 0)
                {
                    // With a random version, each renderer of these three freight kinds has a 30%
                    // chance to draw rnd_version again. The new value also applies to every later
                    // renderer.
                    if (name.Contains("vagon_kritii")
                        ||name.Contains("vagon_poluvagon")
                        ||name.Contains("vagon_cisterna"))
                    {
                        if (Random.value > 0.7f)
                        {
                            rnd_version = Random.Range(1, -texture_version + 1);
                        }
                    }
                    if (name.Contains("vagon_passenger"))
                    {
                        // The first passenger renderer draws once. Later ones reuse whatever
                        // rnd_version holds at that moment, which a freight draw can still change.
                        if (passenger_to_change_version)
                        {
                            rnd_version = Random.Range(1, -texture_version + 1);
                            passenger_to_change_version = false;
                        }       
                    }
                    //Теперь ищем нужный нам элемент в названии
                    for (int j = rnd_version; j > 1; j--)
                    {
                        fullname = path + "v" + j.ToString() + "\\" + name;
                        texture = Resources.Load(fullname) as Texture;
                        if (texture)
                        {
                            break;
                        }
                    }
                }
                if (texture_version > 0)
                {
                    // Versions above 1000 use the Addressables folder p{version - 1000}. For
                    // example, 1002 gives "Assets/Addressables/trains/p2/<name>.png". Only keys
                    // listed by AddressablesManager.AM are requested; otherwise texture stays null
                    // and the Resources fallbacks below run.
                    if(texture_version > 1000)
                    {
                        //новый маршрут "textures\\AddressableTextures\\2\\pantogrh47"
                        fullname = pathAddressables + "p" + (texture_version - 1000).ToString() + "/" + name + ".png";
                        if (AddressablesManager.AM.IsTextureInList(fullname))
                        {
                            if (!loadIndicatorShowed)
                            {
                                if (SceneManager.GetActiveScene().name == "main_menu")
                                {
                                    GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ShowLoadIndicator();
                                }
                                loadIndicatorShowed = true;
                            }
                            // The coroutine waits only when the handle has not already finished.
                            var textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                            if (!textureHandle.IsDone)
                            {
                                yield return textureHandle;
                            }
                            //Если по хэшу не нашел, при запуске билда на мобильных устройствах, нужно чистить кэш и перезаписать хэш
                            if (textureHandle.Status == AsyncOperationStatus.Failed)
                            {
                                // A failure with exactly this HResult clears the dependency cache
                                // for the key and retries the load once. Any other failure goes
                                // straight to the error branch below.
                                if (textureHandle.OperationException.HResult == -2146233088)
                                {
                                    var clearhandle = Addressables.ClearDependencyCacheAsync(fullname, false);
                                    if (!clearhandle.IsDone)
                                    {
                                        yield return clearhandle;
                                    }
                                    if (clearhandle.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                                        if (!textureHandle.IsDone)
                                        {
                                            yield return textureHandle;
                                        }
                                    }
                                }
                            }
                            // On success the loaded Texture2D is used like a Resources texture.
                            if (textureHandle.Status == AsyncOperationStatus.Succeeded)
                            {
                                texture = textureHandle.Result;
                            }
                            else
                            {
                                if (SceneManager.GetActiveScene().name == "main_menu")
                                {
                                    GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().RenderStatus(1);
                                }
                                // A failed load shows status 1 on the menu and ends the whole
                                // coroutine. Later renderers keep their current textures, and
                                // CreateAndSetSprite is not called.
                                yield break;
                            }
                        }
                    }
                    else
                    {
                        // Versions 1 to 1000 load from the Resources folder v{version}.
                        fullname = path + "v" + texture_version.ToString() + "\\" + name;
                        texture = Resources.Load(fullname) as Texture;
                    }      
                }
                // Fallback to the unversioned base folder. This is the only lookup for version 0,
                // and it also covers versions whose v folders had nothing.
                if (!texture)
                {
                    fullname = path + name;
                    texture = Resources.Load(fullname) as Texture;
                }
                if (!texture)
                {
                    // A bogie still without a texture drops the suffix and retries, so
                    // "d1_telejka" becomes "d1". The retry tries the Addressables folder for
                    // versions above 1000, otherwise only the base folder.
                    if (name.Contains("_telejka"))
                    {
                        name = name.Replace("_telejka", "");
                        if (texture_version > 1000)
                        {
                            fullname = pathAddressables + "p" + (texture_version - 1000).ToString() + "/" + name + ".png";
                            if (AddressablesManager.AM.IsTextureInList(fullname))
                            {
                                if (!loadIndicatorShowed)
                                {
                                    if (SceneManager.GetActiveScene().name == "main_menu")
                                    {
                                        GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ShowLoadIndicator();
                                    }
                                    loadIndicatorShowed = true;
                                }
                                var textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                                if (!textureHandle.IsDone)
                                {
                                    yield return textureHandle;
                                }
                                //Если по хэшу не нашел, при запуске билда на мобильных устройствах, нужно чистить кэш и перезаписать хэш
                                if (textureHandle.Status == AsyncOperationStatus.Failed)
                                {
                                    if (textureHandle.OperationException.HResult == -2146233088)
                                    {
                                        var clearhandle = Addressables.ClearDependencyCacheAsync(fullname, false);
                                        if (!clearhandle.IsDone)
                                        {
                                            yield return clearhandle;
                                        }
                                        if (clearhandle.Status == AsyncOperationStatus.Succeeded)
                                        {
                                            textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                                            if (!textureHandle.IsDone)
                                            {
                                                yield return textureHandle;
                                            }
                                        }
                                    }
                                }
                                if (textureHandle.Status == AsyncOperationStatus.Succeeded)
                                {
                                    texture = textureHandle.Result;
                                }
                                else
                                {
                                    if (SceneManager.GetActiveScene().name == "main_menu")
                                    {
                                        GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().RenderStatus(1);
                                    }
                                    yield break;
                                }
                            }
                        }
                        else
                        {
                            fullname = path + name;
                            texture = Resources.Load(fullname) as Texture;
                        }
                    }
                    // A pantograph drops its suffix, so "r2_pantograf" becomes "r2". It then tries
                    // Addressables or the v{texture_version} folder, then the base folder. The
                    // name checked here may already have lost "_telejka" above.
                    if (name.Contains("_pantograf"))
                    {
                        name = name.Replace("_pantograf", "");
                        if (texture_version > 1000)
                        {
                            //новый маршрут "textures\\AddressableTextures\\2\\pantogrh47"
                            fullname = pathAddressables + "p" + (texture_version - 1000).ToString() + "/" + name + ".png";
                            if (AddressablesManager.AM.IsTextureInList(fullname))
                            {
                                if (!loadIndicatorShowed)
                                {
                                    if (SceneManager.GetActiveScene().name == "main_menu")
                                    {
                                        GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ShowLoadIndicator();
                                    }
                                    loadIndicatorShowed = true;
                                }
                                var textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                                if (!textureHandle.IsDone)
                                {
                                    yield return textureHandle;
                                }
                                //Если по хэшу не нашел, при запуске билда на мобильных устройствах, нужно чистить кэш и перезаписать хэш
                                if (textureHandle.Status == AsyncOperationStatus.Failed)
                                {
                                    if (textureHandle.OperationException.HResult == -2146233088)
                                    {
                                        var clearhandle = Addressables.ClearDependencyCacheAsync(fullname, false);
                                        if (!clearhandle.IsDone)
                                        {
                                            yield return clearhandle;
                                        }
                                        if (clearhandle.Status == AsyncOperationStatus.Succeeded)
                                        {
                                            textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
                                            if (!textureHandle.IsDone)
                                            {
                                                yield return textureHandle;
                                            }
                                        }
                                    }
                                }
                                if (textureHandle.Status == AsyncOperationStatus.Succeeded)
                                {
                                    texture = textureHandle.Result;
                                }
                                else
                                {
                                    if (SceneManager.GetActiveScene().name == "main_menu")
                                    {
                                        GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().RenderStatus(1);
                                    }
                                    yield break;
                                }
                            }
                        }
                        else
                        {
                            fullname = path + "v" + texture_version.ToString() + "\\" + name;
                            texture = Resources.Load(fullname) as Texture;
                        }
                        if (!texture)
                        {
                            fullname = path + name;
                            texture = Resources.Load(fullname) as Texture;
                        }
                    }
                }
                //Если обнаружили текстуру, то применяем ее к объекту и всем его дочерним объектам
                if (texture)
                {
                    // The renderer's current block is read first, so its other properties are kept
                    // and only _MainTex changes. Because the shared block is refilled for each
                    // renderer, no value carries over between renderers.
                    rend[i].GetPropertyBlock(propBlock);
                    propBlock.SetTexture("_MainTex", texture);
                    rend[i].SetPropertyBlock(propBlock);
                }
            }
        }
        // Reached only when no Addressables load failed.
        if (SceneManager.GetActiveScene().name == "main_menu")
        {
            GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().CreateAndSetSprite(version_num);
        }
    }
    
    /// <summary>
    /// Calls CoupleAction on every wagon whose coupleActionIsRequired is set. The first argument is
    /// true only when a wagon comes before this one, and the second only when one comes after.
    /// Start calls this only when there is at least one wagon.
    /// </summary>
    public void CoupleActionWithWagon() //процесс обработки вагонов на препятствия, если они есть
    {
        int N = Real_wagon_count;
        if (N == 1)
        {
            // A single wagon has no neighbour on either side.
            if (wagon_tc[0].coupleActionIsRequired)
            {
                wagon_tc[0].CoupleAction(false, false);
            }
        }
        else
        {
            // In a longer train the first wagon has only a wagon behind it, the last only one
            // ahead, and each middle wagon has both.
            if (wagon_tc[0].coupleActionIsRequired)
            {
                wagon_tc[0].CoupleAction(false, true);
            }
        
            if (wagon_tc[N-1].coupleActionIsRequired)
            {
                wagon_tc[N-1].CoupleAction(true, false);
            }
            for (int i = 1; i < N-1; i++)
            {
                if (wagon_tc[i].coupleActionIsRequired)
                {
                    wagon_tc[i].CoupleAction(true, true);
                }
            }
        }
        
    }

    public void Start()
    {
        // set_texture(0) is started only when the application is not playing. Version 0 means only
        // base-folder textures are used.
        if (!Application.isPlaying)
        {
            StartCoroutine(set_texture(0));
        }

        // Arrays are reference types, so points, prev_point and next_point are the analyzer's own
        // arrays, not copies.
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizerForMenu>();
        points = pathanalizer.points;
        
        prev_point = pathanalizer.prev_point;
        next_point = pathanalizer.next_point;
        // Each child is one wagon, in child order from the head backwards. Each child must carry a
        // Rigidbody and a TrainCollisionMain.
        Real_wagon_count = transform.childCount; //узнаем действительное количество

        int N = Real_wagon_count;
        first_axis_distance = new float[N];
        second_axis_distance = new float[N];
        wagon_tc = new TrainCollisionMain[N];
        wagon = new Rigidbody[N];
        //Загружаем реальные вагоны
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Children are activated before their components are collected.
            transform.GetChild(i).gameObject.SetActive(true);
            wagon[i] = transform.GetChild(i).GetComponent<Rigidbody>();
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>(); //не оптимально
        }
        //настраиваем растояния между ними
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Example: previous third_axis 2, this first_axis 1.5 and a gap of 0.4 give 3.9 for
            // this wagon.
            if (i == 0) //если первый
            {
                //первый вагон, 0 не должнен быть использован
                first_axis_distance[i] = wagon_tc[i].first_axis;
            }
            else
            {
                first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + between_wagon_distance;
            }
            second_axis_distance[i] = wagon_tc[i].second_axis;
        }
        //для последнего вагона
        if (Real_wagon_count > 0)
        {
            // Guarded because a train with no children would index -1 here.
            last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
        }

        cur = pathanalizer.Start_Point;
        increment = 1;
        // The ring index is reset to its last slot before the buffer is filled.
        points_passed_cur = points_passed_count + 1; //в начале все времена обнулены, что отражается в начальном положении индекса

        if (Real_wagon_count > 0)
        {

            pos = points[cur];
            int a = cur;
            // Fills slots 101 down to 1 with the chain of points behind cur, using get_prev_point.
            // Slot 101 holds the point just behind cur, and each lower slot lies one point further
            // back. Slot 0 is not written here and keeps 0.
            for (int i = points_passed.Length - 1; i > 0; i--)
            {
                points_passed[i] = pathanalizer.get_prev_point(a, increment);//остаточно использовать только prev_point[] и next_point[]

                points_passed_increment[i] = increment;
                a = points_passed[i];
            }
            // pos equals points[cur] and calc_speed is 0, so first_axis_pos returns through its
            // early branch and pos does not change.
            pos = first_axis_pos(); //pos - положение объекта

            // The backward searches start from the newest slot, 101.
            points_passed_wagon_cur = points_passed_cur; //задаем, каждый новый вагон изначально стартует тут же, он потом сдвигается


            axis_P = pos;
            for (int i = 0; i < Real_wagon_count; i++)
            {
                // Each wagon sits first_axis_distance behind the current reference point.
                wagon[i].transform.position = axis_pos(first_axis_distance[i], axis_P);
                // The wagon's rear point lies second_axis_distance behind its own position, and
                // the next wagon is measured from there.
                axis_P = axis_pos(second_axis_distance[i], wagon[i].transform.position);
                // The wagon's forward axis points from its position toward its rear point.
                wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon[i].transform.position);
            }
            axis_P = axis_pos(last_axis_distance, axis_P);

            
            // sec_point still holds the slot where that last call stopped.
            last_cur = points_passed[sec_point];

            // Couplings are handled only after every wagon has its final position and rotation.
            CoupleActionWithWagon();
        }
    }
    /// <summary>
    /// отвечает за передписывание положения первой оси с учетом слр сохраненных данных
    /// </summary>
    /// <returns></returns>
    private Vector3 first_axis_pos() //передвижение локомотива
    {
        // Distance left to the target point cur.
        float dist = Vector3.Magnitude(points[cur] - pos);
        float last_dist = 0;
        // If the step fits inside the current segment, pos just moves straight toward points[cur]
        // by calc_speed.
        if (dist >= calc_speed)
        {
            return pos + Vector3.Normalize(points[cur] - pos) * calc_speed; //остаемся в пределах текущей секции
        }
        while (dist < calc_speed)
        {
            //считаем, пока сегменты пути не покроют нашу дистанцию
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1; //меняем индекс элемента масива на след. //ring++
            // Each pass moves the ring one slot forward, from 101 round to 0, and records cur and
            // increment there.
            points_passed[points_passed_cur] = cur; //записываем в след элемент (для определения вектора и следующего элемента пути)
            points_passed_increment[points_passed_cur] = increment; //записываем направление следования

            pathanalizer.get_next_point(cur, increment);
            // Remainder of the step that falls on the segment just added.
            last_dist = calc_speed - dist; //остаток дистанции на последнем сегменте
            dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]); //следующий сегмент пути
        }

        // Result lies last_dist along the segment from the newest recorded point toward cur.
        return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * last_dist; //выпускаем за пределы последней секции
    }
    /// <summary>
    /// Метод,опираюихся на кооринаты родительского положения для вагонов
    /// </summary>
    /// <param name="use_dist"> параметр колесной базы</param>
    /// <param name="pos"> входные координаты параметра pos </param>
    /// <returns></returns>
    private Vector3 axis_pos(float use_dist, Vector3 pos)
    {
        // Reset so that sec_point always describes this call only.
        sec_point = -1;
        // Squared lengths are compared, so no square root is needed per point.
        float sqrd = use_dist * use_dist;
        int jump = points_passed_wagon_cur;
        int jumps = 0;
        
        // Walks back through the ring, from 0 round to 101, while points are still closer than
        // use_dist to pos.
        while (Vector3.SqrMagnitude(pos - points[points_passed[jump]]) < (sqrd))
        {
            jump = jump > 0 ? jump - 1 : points_passed_count + 1;
            jumps++;
        }

        sec_point = jump;

        // If the very first point is already at or beyond use_dist, the result is pos moved
        // use_dist straight toward it. points_passed_wagon_cur stays as it was.
        if (jumps == 0) //если все точки в радиусе колеса
        {
            //равноудалено, можно смело брать любую
            ret_pos = pos - use_dist * Vector3.Normalize(pos - points[points_passed[sec_point]]);
            return ret_pos;
        }
        
        // This is the slot checked just before the loop stopped, so its point is inside the
        // distance while sec_point's is not. It uses the same wrap from 101 to 0.
        sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
        float l1 = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
        float l2 = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
        // k interpolates linearly between the two distances. For example, l2 = 1, l1 = 3 and
        // use_dist = 2 give k = 0.5, the midpoint of the two points.
        float k = (use_dist - l2) / (l1 - l2);
        
        ret_pos = points[points_passed[sec_point_next]] + k * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);

        // The next search resumes here, so each wagon behind only scans points further back.
        points_passed_wagon_cur = sec_point;
        return ret_pos;
    }
    /// <summary>
    /// Adds all three axle offsets of each wagon plus one gap per wagon. For example, two wagons
    /// with offsets 1, 10 and 1 and a gap of 0.4 give 24.8.
    /// </summary>
    public float calculate_train_length()
    {
        float length = 0;

        for (int i = 0; i < Real_wagon_count; i++)
        {
            length += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
        }

        return length;
    }
    /// <summary>
    /// Returns the head position computed in Start.
    /// </summary>
    public Vector3 GetTrainPos()
    {
        return pos;
    }

    // Update is called once per frame
    private void Update()
    {

    }
}
