/*
 * Drives the save-game panel as a singleton. Start finds the UI through fixed hierarchy paths,
 * wires the close and save buttons, and takes the first "File" row as a template slot.
 * GenerateFileSlots fills one slot per save returned by DataPersistenceManager, cloning the
 * template when more are needed and hiding spare ones. Each slot's delete and select buttons call
 * back with that slot's index, which indexes `fileList` from the last generation. Slots are
 * regenerated on every OnEnable after the first start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SavePanel : MonoBehaviour
{
	/// <summary>
	/// Realtime delay, so closing still works while time scale is zero.
	/// </summary>
	WaitForSecondsRealtime delay = new WaitForSecondsRealtime(0.1f);

	public static SavePanel SP;
	private string[] fileList;
	private string[] timeList;
	private List<GameObject> save_slots;
	private InputField input;
	private Button file_Edit_Button_1;

    // ---------------------------------------
    private void OnDestroy()
    {
        // Clears the static reference only if it still points to this instance.
        if (SP == this)
        {
            SP = null;
        }
    }

    void Start()
    {
		//singleton
		if (SP != null)
			Destroy(SP);
		// Any older SavePanel component is destroyed, so the newest instance wins.
		SP = this;

        //Закрытие панели.
        GameObject.Find("Canvas").transform.Find("Panel_Save").transform.Find("Button_Close_Save").GetComponentInChildren<Button>().onClick.AddListener(ClosePanel);
		
		//Сохранение.
		input = GameObject.Find("Canvas").transform.Find("Panel_Save").transform.Find("File_Edit_Parent").transform.Find("File_Edit").transform.Find("File_Edit_name_InputField").GetComponent<InputField>();
		file_Edit_Button_1 = GameObject.Find("Canvas").transform.Find("Panel_Save").transform.Find("File_Edit_Parent").transform.Find("File_Edit").transform.Find("File_Edit_Button_1").GetComponent<Button>();
		file_Edit_Button_1.onClick.AddListener(SaveFile);
		file_Edit_Button_1.GetComponentInChildren<Text>().text = LocalDictionary.dictionary["saveFile"];

        //Дополнительные слоты.
        save_slots = new List<GameObject>();
        // Template slot. Its children are used by index: 0 time text, 1 file name text, 2 delete
        // button, 3 select button.
        save_slots.Add(GameObject.Find("Canvas").transform.Find("Panel_Save").transform.Find("Scroll Parent").transform.Find("Scroll View").transform.Find("Viewport").transform.Find("Content").transform.Find("File").gameObject);
        // Удаление
        save_slots[0].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { DeleteFile(0); });
        save_slots[0].transform.GetChild(2).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
        // Выбор имени файла
        save_slots[0].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { SetFileName(0); });
        save_slots[0].transform.GetChild(3).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["selectFile"];

        GenerateFileSlots();
    }

	public void EnableDisableButton(bool state)
	{
		file_Edit_Button_1.interactable = state;
	}

    public void ClosePanel()
    {
        // Started by name, so the coroutine can also be stopped by that name.
        StartCoroutine("ClosePanelCoroutine");
    }

    IEnumerator ClosePanelCoroutine()
    {
		yield return delay;
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
		// On the first activation OnEnable runs before Start, when the UI references are still
		// unset; Start then generates the slots itself.
		if (SP == null)
		{
			return;
		}
		GenerateFileSlots();
	}

    // Метод отображает тайлы сохранений.
	public void GenerateFileSlots()
	{
		file_Edit_Button_1.interactable = true;

        // `timeList` comes back through the out parameter and is read with the same index as
        // `fileList`.
        fileList = DataPersistenceManager.DPM.GetSavesList(out timeList);
        for (int a = 0; a < fileList.Length; a++)
        {
            if (a >= save_slots.Count)
            {
                // Copied into a local so each lambda keeps its own slot index; capturing `a`
                // directly would give every button the loop's final value.
                int index = a;
				save_slots.Add(Instantiate(save_slots[0]));
                save_slots[a].transform.SetParent(save_slots[0].transform.parent);
                save_slots[a].transform.position = save_slots[0].transform.position;
				save_slots[a].transform.localScale = save_slots[0].transform.localScale;
				// Listeners added at runtime are not copied by Instantiate, so clones get their
				// own here.
				save_slots[a].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { DeleteFile(index); });
				save_slots[a].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { SetFileName(index); });
			}
            save_slots[a].transform.GetChild(0).GetComponent<Text>().text = timeList[a];
            save_slots[a].transform.GetChild(1).GetComponent<Text>().text = fileList[a];

			save_slots[a].SetActive(true);
		}
        // Slots beyond the current save count are hidden, not destroyed, and reused on the next
        // call.
        for (int a = fileList.Length; a < save_slots.Count; a++)
        {
            save_slots[a].SetActive(false);
        }
    }


    // Удаление файла.
    private void DeleteFile(int index) 
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        // With no saves there is no valid index to pass on.
        if (fileList.Length == 0)
        {
            return;
        }
        DataPersistenceManager.DPM.AskFileDeletion(index);
    }

    // Подстановка имени файла в поле ввода.
    private void SetFileName(int index)
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        input.text = fileList[index];
    }

    // Сохранение файла.
    private void SaveFile()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        DataPersistenceManager.DPM.CheckIfFileExistAndSave(input.text);
    }
}
