/*
 * Keeps one game state record alive across scene changes and moves it between the running scene
 * and JSON save files in Application.persistentDataPath. NewGame builds the record from the
 * Freeplay_link object, and Save gathers data from scene components into it and writes it to disk.
 * LoadInit reads and deserializes a file, copies freeplay settings back onto Freeplay_link and
 * loads the saved scene; PreLoad and Load then hand the record to the new scene's objects.
 * GetSavesList fills fileList, and AskFileDeletion and DeleteFile use indices into that array, so
 * listing must come before deleting.
 */
using System.IO;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json;
using UnityEngine.UI;

public class DataPersistenceManager : MonoBehaviour
{
    [SerializeField] private string extension = ".ets";

    private bool loadedFromFile = false;

    private GameData gameData;
    public static DataPersistenceManager DPM;

    private List<IDataPersistence> dataPersistenceObjects;
    private string path;
    private string file;

    private string[] fileList;
    private int currentIndex;

    public bool loadPointsReferenceRequired = false;

    /// <summary>
    /// The first instance becomes DPM and any later copy destroys itself before touching the shared
    /// JSON settings. EnsureList keeps List&lt;Quaternion&gt; and List&lt;Vector3&gt; available to
    /// Newtonsoft.Json on ahead-of-time builds, where generic lists would otherwise not be
    /// generated.
    /// </summary>
    private void Awake()
    {
        if (DPM != null)
        {
            Destroy(this.gameObject);
            return;
        }
        DPM = this;

        AotHelper.EnsureList<Quaternion>();
        AotHelper.EnsureList<Vector3>();

        path = Application.persistentDataPath;
        file = "";


        // DefaultSettings applies to every JsonConvert call that passes no settings object,
        // including the Formatting-only overload used by Save, so the Quaternion and Vector3
        // converters are used both when writing and when reading saves.
        JsonConvert.DefaultSettings = () =>
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            settings.Converters.Add(new QuaternionConverter());
            settings.Converters.Add(new Vector3Converter());
            return settings;
        };
    }

    /// <summary>
    /// Clears DPM only when this object is the registered instance, so a duplicate destroyed in
    /// Awake leaves the live one in place.
    /// </summary>
    private void OnDestroy()
    {
        if(DPM == this)
        DPM = null;
    }

    /// <summary>
    /// The version string is parsed with the invariant culture so that "0.907" reads the same on
    /// every locale; a version that is not a single float makes float.Parse throw.
    /// DontDestroyOnLoad keeps the manager and its new record through the scene switch that
    /// follows.
    /// </summary>
    public void NewGame(string levelName)
    {
        loadedFromFile = false;
        DontDestroyOnLoad(this.gameObject);
        gameData = new GameData
            (float.Parse(Application.version, CultureInfo.InvariantCulture), levelName,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment);

        gameData.ItitArrays();
    }

    public bool CheckIfLoadedFromFile() { return loadedFromFile; }

    /// <summary>
    /// An empty name shows the help error and stops. The file field is set before any dialog opens,
    /// so Save, run directly or from the overwrite confirmation, writes to this name plus the
    /// extension.
    /// </summary>
    public void CheckIfFileExistAndSave(string fileNameToSave)
    {
        if (fileNameToSave == "") { controls.CTRL.ErrorWindow(LocalDictionary.dictionary["savehelp"]); return; }
        file = fileNameToSave + extension;

        if (File.Exists(Path.Combine(path, file)))
        {           
                controls.CTRL.dialog_window(LocalDictionary.dictionary["saveOwerwrite"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"],
                   DPM.Save, controls.CTRL.close_dialog_window);
            
        }
        else { Save(); }
    }

    /// <summary>
    /// Closing the dialog here covers the path through the overwrite confirmation. The record is
    /// filled in a fixed order: the array setup call, the wagon limit, rotation_switch, every
    /// active IDataPersistence component, then PathAnalizer and RoadPaths. Inactive objects are not
    /// searched, unlike in Load. The save button stays disabled on success because the panel
    /// closes, and it is re-enabled only when an exception shows the error.
    /// </summary>
    public void Save()
    {
        loadedFromFile = false;
        SavePanel.SP.EnableDisableButton(false);

        controls.CTRL.close_dialog_window();

        gameData.ItitArrays();

        gameData.Max_wagon_count = DataSettings.DS.Max_wagon_count;

        if(rotation_switch.RS != null) { rotation_switch.RS.SaveData(ref gameData); }

        dataPersistenceObjects = new List<IDataPersistence>(FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistence>());
        for (int i = 0; i < dataPersistenceObjects.Count; i++) { dataPersistenceObjects[i].SaveData(ref gameData); }

        PathAnalizer.PA.SaveData(ref gameData);
        if (RoadPaths.RP != null) { RoadPaths.RP.SaveData(ref gameData); }


        try
        {
            string DataToStore = JsonConvert.SerializeObject(gameData, Formatting.Indented);

            Directory.CreateDirectory(path);

            // FileMode.Create truncates an existing file, so an overwrite replaces the whole
            // previous save.
            FileStream stream = new FileStream(Path.Combine(path, file), FileMode.Create);
            StreamWriter writer = new StreamWriter(stream);

            writer.Write(DataToStore);
            writer.Dispose();
            stream.Close();
            
            SavePanel.SP.ClosePanel();
        }
        catch (System.Exception e)
        {
            controls.CTRL.ErrorWindow(LocalDictionary.dictionary["saveError"] + "\n" + e.Message);
            SavePanel.SP.EnableDisableButton(true);
        }

    }

    /// <summary>
    /// The back button is locked while loading and unlocked only in the catch block; a missing file
    /// makes FileMode.Open throw into that block. Freeplay_link is kept across the scene load so
    /// the next scene can read the restored settings.
    /// </summary>
    public void LoadInit(string fileNameToLoad)
    {        
        try
        {
            DontDestroyOnLoad(this.gameObject);
            GameObject.Find("Button_Back_from_Load").GetComponent<Button>().interactable = false;

            file = fileNameToLoad + extension;
            FileStream stream = new FileStream(Path.Combine(path, file), FileMode.Open);
            StreamReader reader = new StreamReader(stream);

            string DataToLoad = reader.ReadToEnd();

            reader.Dispose();
            stream.Close();

            gameData = JsonConvert.DeserializeObject<GameData>(DataToLoad);

            DontDestroyOnLoad(GameObject.Find("Freeplay_link").gameObject);

            DataSettings.DS.SetWagonCount(gameData.Max_wagon_count);
            // Levels whose name contains "mission" skip the copy, so only freeplay saves restore
            // task, train and environment settings and record the loaded file name, extension
            // included.
            if (!gameData.level.Contains("mission"))
            {
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task = gameData.task;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train = gameData.train;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version = gameData.train_color_version;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type = gameData.train_power_type;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty = gameData.difficulty;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season = gameData.season;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day = gameData.time_of_day;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment = gameData.sediment;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile = file;
            }

            loadedFromFile = true;

            // Example: a save of fp_level_7 with version 0.9 sets the flag, while 0.907 or later
            // leaves it alone. The flag is never reset to false here.
            if (gameData.level == "fp_level_7" && gameData.version < 0.907f) { loadPointsReferenceRequired = true; }

            SceneManager.LoadScene(gameData.level);
        }
        catch (System.Exception e)
        {
            loadedFromFile = false;
            GameObject.Find("Button_Back_from_Load").GetComponent<Button>().interactable = true;
            GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ErrorWindow
                (LocalDictionary.dictionary["loadError"] + "\n" + e.Message);
        }
    }

    /// <summary>
    /// Train objects are only added when the saved name list exists, so a record without it leaves
    /// the train pool unchanged.
    /// </summary>
    public void PreLoad()
    {
        controls.CTRL.SetSpeedLimitsAfterLoad(gameData.station_passenger_speed_value, gameData.station_cargo_speed_value,
            gameData.metro_speed_value, gameData.metro_station_speed_value);

        if(gameData.addedTrainsGameobjectNames!= null)
        {
            controls.CTRL.AddMaintrainToPoolBeforeLoad(gameData.maintrainpoolCount);
            controls.CTRL.Add_Train_Before_Load(gameData.addedTrainsGameobjectNames);
        }
    }

    /// <summary>
    /// PathAnalizer is restarted before any data arrives. Train pool parameters go in before
    /// components read their data, inactive IDataPersistence objects are included, RoadPaths and
    /// PathAnalizer load after them, rotation starts only once all data is in place, and
    /// LoadDataLate runs last.
    /// </summary>
    public void Load()
    {
        PathAnalizer.PA.restart();
        if(gameData.trainConfigurationData != null)
        {
            controls.CTRL.SetMaintrainPoolParamsBeforeLoad(ref gameData);
        }

        if (rotation_switch.RS != null) { rotation_switch.RS.LoadData(ref gameData); }

        dataPersistenceObjects = new List<IDataPersistence>(FindObjectsOfType<MonoBehaviour>(true).OfType<IDataPersistence>());
        for (int i = 0; i < dataPersistenceObjects.Count; i++) { dataPersistenceObjects[i].LoadData(ref gameData); }

        if (RoadPaths.RP != null) { RoadPaths.RP.LoadData(ref gameData); }

        PathAnalizer.PA.LoadData(ref gameData);

        if (rotation_switch.RS != null) { rotation_switch.RS.StartRotationAfterLoad(); }

        controls.CTRL.LoadDataLate(ref gameData);
    }

    /// <summary>
    /// These lookups return -1 when the name has no entry; the texture out value is -1000 in that
    /// case.
    /// </summary>
    public int GetFreetrainIdByName(string name)
    {
        if (gameData.FreevreRa.ContainsKey(name)) { return gameData.FreevreRa[name].train_id; }
        return -1;
    }

    public int GetFreeTrainSeedAndTextureByName(string name, out int texture_version)
    {
        texture_version = -1000;

        if (gameData.FreevreRa.ContainsKey(name))
        {
            texture_version = gameData.FreevreRa[name].texture_version;
            return gameData.FreevreRa[name].seed;
        }
        return -1;
    }

    public int GetFreetrainBornCountByName(string name)
    {
        if (gameData.FreevreRa.ContainsKey(name)) { return gameData.FreevreRa[name].bornWagonCount; }
        return -1;
    }

    /// <summary>
    /// Returns false as soon as any stored entry already uses the id, and true when none does,
    /// including when there are no entries.
    /// </summary>
    public bool CheckFreetrainIdIsFree(int id)
    {
        for(int i = 0; i < gameData.FreevreRa.Count; i++)
        {
            if(gameData.FreevreRa.Values.ElementAt(i).train_id == id) { return false; }
        }
        return true;
    }

    public float GetLoadedGameVersion()
    {
        return gameData.version;
    }

    /// <summary>
    /// Returns a reference to the field itself, so callers can change or replace the record the
    /// manager saves.
    /// </summary>
    public ref GameData GetData() { return ref gameData; }

    public bool GetRealisticModeValue()
    {
        return gameData.realistic_mode_value;
    }

    /// <summary>
    /// The returned names have no folder or extension and are also kept in fileList, so their
    /// indices are the ones AskFileDeletion expects. timeList runs in parallel and holds each
    /// file's local last-write time as day.month.year and 24-hour hours:minutes.
    /// </summary>
    public string[] GetSavesList(out string[] timeList)
    {
        fileList = Directory.GetFiles(path, "*.ets");

        timeList = new string[fileList.Length];

        for(int i = 0;i < fileList.Length;i++)
        {
            timeList[i] = File.GetLastWriteTime(fileList[i]).ToString("dd.MM.yyyy HH:mm");
            fileList[i] = Path.GetFileNameWithoutExtension(fileList[i]);            
        }
        return fileList;
    }

    /// <summary>
    /// The index is stored until confirmation. When controls.CTRL is null, the dialog opens on
    /// Panel_FreePlay_Menu; otherwise controls.CTRL opens it.
    /// </summary>
    public void AskFileDeletion(int index)
    {
        currentIndex = index;

        if (controls.CTRL == null)
        {
            GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().dialog_window(LocalDictionary.dictionary["deleteFile"],
              LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], DPM.DeleteFile, GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().close_dialog_window);
        }
        else
        {
            controls.CTRL.dialog_window(LocalDictionary.dictionary["deleteFile"],
              LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], DPM.DeleteFile, controls.CTRL.close_dialog_window);
        }
    }

    /// <summary>
    /// The dialog is closed before deleting, and the slot list is rebuilt through LoadPanel or
    /// SavePanel with the same controls.CTRL null test. A stale or out-of-range index, or a failed
    /// delete, lands in the catch and shows the error on whichever menu is active.
    /// </summary>
    private void DeleteFile()
    {
        try
        {
            if(controls.CTRL == null) { GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().close_dialog_window(); }
            else { controls.CTRL.close_dialog_window(); }           

            File.Delete(Path.Combine(path, fileList[currentIndex])+extension);

            if(controls.CTRL == null) { GameObject.Find("Panel_Load").GetComponent<LoadPanel>().GenerateFileSlots(); }
            else { SavePanel.SP.GenerateFileSlots(); }

        }
        catch (System.Exception e)
        {
            if (controls.CTRL == null)
            {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ErrorWindow
                (LocalDictionary.dictionary["deleteError"] + "\n" + e.Message);
            }
            else { controls.CTRL.ErrorWindow(LocalDictionary.dictionary["deleteError"] + "\n" + e.Message); }    
        }
    }
}
