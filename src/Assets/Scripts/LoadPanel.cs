/*
 * Fills the load-game panel with one row per save. Start finds the template row, wires its load
 * and delete buttons to index 0, localizes their labels and builds the list; later enables rebuild
 * it. GenerateFileSlots asks DataPersistenceManager for the save names and times and clones the
 * template for rows that do not exist yet. It then fills the texts and hides rows beyond the
 * current count, so rows are reused and never destroyed. Load and DeleteFile hand the chosen index
 * back to DataPersistenceManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking;

public class LoadPanel : MonoBehaviour {

    private string[] fileList;
    private string[] timeList;
    private List<GameObject> save_slots;
    private AudioManagerMenu audiomanager;

    private Ray ray;
    private RaycastHit hit;
    private string lastHitName = "";
    private int hitCount;
    
    void Start ()
    {
        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManagerMenu>();

        save_slots = new List<GameObject>();
        save_slots.Add(GameObject.Find("Canvas").transform.Find("Panel_Load").transform.Find("Scroll Parent").transform.Find("Scroll View").transform.Find("Viewport").transform.Find("Content").transform.Find("File").gameObject);
        save_slots[0].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => Load(0));
        save_slots[0].transform.GetChild(2).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["load"].ToUpper();
        save_slots[0].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() =>

            DeleteFile(0)

        );
        save_slots[0].transform.GetChild(3).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
        GenerateFileSlots();

    }
    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, while audiomanager and save_slots are
        // still unset; in that case Start builds the list itself.
        if (audiomanager == null)
        {
            return;
        }
        GenerateFileSlots();
    }
    public void GenerateFileSlots()
    {
        fileList = DataPersistenceManager.DPM.GetSavesList(out timeList);

        for (int i=0;i< fileList.Length;i++)
        {
            if (i >= save_slots.Count)
            {
                // A for-loop variable is shared by every lambda that captures it, so the index is
                // copied here. Capturing i directly would make every cloned button use its value
                // after the loop ends.
                int index = i;
                save_slots.Add(Instantiate(save_slots[0]));
                save_slots[i].name = "File_" + i;
                save_slots[i].transform.SetParent(save_slots[0].transform.parent);
                save_slots[i].transform.position = save_slots[0].transform.position;
                save_slots[i].transform.localScale = save_slots[0].transform.localScale;
                save_slots[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => Load(index));
                save_slots[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => DeleteFile(index));
            }
            // Child 0 shows the save time and child 1 the file name; children 2 and 3 are the load
            // and delete buttons.
            save_slots[i].transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = timeList[i];
            save_slots[i].transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = fileList[i];
            save_slots[i].SetActive(true);
        }
        for (int i = fileList.Length; i < save_slots.Count ; i++)
        {
            save_slots[i].SetActive(false);
        }
    }
    private void Load(int index)
    {
        audiomanager.Play_UI_Sound(audiomanager.click);
        DataPersistenceManager.DPM.LoadInit(fileList[index]);
    }
    private void DeleteFile(int index)
    {

        audiomanager.Play_UI_Sound(audiomanager.click);
        if ( fileList.Length == 0)
        {
            return;
        }
        DataPersistenceManager.DPM.AskFileDeletion(index);
        
    }
    
    void Update () {
    }
}
