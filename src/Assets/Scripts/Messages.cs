/*
 * Keeps the game's list of timestamped messages and mirrors it into a pooled set of rows in the
 * messages panel, each row with a time, a text and up to two buttons whose actions depend on the
 * message type. Messages come in through add_message, add_random_task and crash_info, and are
 * saved and restored through the IDataPersistence pair. They are drawn only when generate_messages
 * runs, so a caller that changes the list must call it to refresh the panel. The class also owns
 * the free hunt mode switches: each toggle flips a flag on controls.CTRL, lights its lamp and
 * posts a screen message. Start must run before the panel or lamps are touched, since it finds
 * every UI object by its path under the Canvas.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.UI;

public class Messages : MonoBehaviour, IDataPersistence
{
    //Класс сообщений
    public static Messages MES; //Ссылка на к-нд для доступа
    /// <summary>
    /// The scroll view's Content rect; move_down scrolls the panel by moving it.
    /// </summary>
    private RectTransform rect; //Компонент Rect Transform
    private float height;       //Высота окна со скроллом сообщений
    /// <summary>
    /// Left and bottom offsets of a row's text in the template row, read once in Start before
    /// generate_messages shifts any of them.
    /// </summary>
    private Vector2 offsetMinStart; //Отступы начала текста в сообщениях
    /// <summary>
    /// Reused position vector; move_down animates its y and writes it to rect.
    /// </summary>
    private Vector3 pos;        //Позиция, которая хранится для задания компонента Rect Transform
    /// <summary>
    /// Pool of message rows. Element 0 is the template row found in the scene, and every other row
    /// is cloned from it. Rows past Messages_list.Count are kept but hidden.
    /// </summary>
    private List<GameObject> UI_messages; //Список UI сообщений
    private int message_num;    //Кол-во сообщений
    /// <summary>
    /// Rows created up front in Start, the template included.
    /// </summary>
    private int UI_num = 15;    //Кол-во сообщений
    /// <summary>
    /// Start assigns the lamps only in free hunt mode, so the toggles and SetParamsAfterLoad need
    /// that mode.
    /// </summary>
    GameObject crane_mode_lamp, breakdown_mode_lamp, ai_breakdown_mode_lamp, track_damage_mode_lamp, track_damage_mode; // Ссылки на объекты индикаторов


    /// <summary>
    /// Clears the static reference only when it still points to this instance, so a newer instance
    /// registered in MES stays in place.
    /// </summary>
    void OnDestroy()
    {
        if (MES == this)
        {
            MES = null;
        }
    }

    /// <summary>
    /// Ordered message data; the row at index i in UI_messages shows the entry at index i here.
    /// </summary>
    public List<Message_with_actions> Messages_list = new List<Message_with_actions>();

    /// <summary>
    /// Appends saved messages to the current list without clearing it. A wagon_id of -1 means no
    /// wagon; any other id is turned back into a wagon reference through controls.CTRL, so the
    /// wagons must exist before this runs. The panel is not redrawn here.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        for (int i = 0; i < data.Messages_list.Count; i++)
        {
            Message_with_actions new_m = new Message_with_actions();
            new_m.time = data.Messages_list[i].time;
            new_m.text = data.Messages_list[i].text;
            new_m.type = data.Messages_list[i].type;
            new_m.train_id = data.Messages_list[i].train_id;
            if (data.Messages_list[i].wagon_id != -1)
            {
                new_m.tc = controls.CTRL.GetWagonByID(data.Messages_list[i].wagon_id);
            }
            new_m.deletable = data.Messages_list[i].deletable;
            Messages_list.Add(new_m);
        }
    }
    /// <summary>
    /// Writes each message as plain data. The wagon reference cannot be stored, so its wagon_id is
    /// saved instead, with -1 for messages that have no wagon, matching the check in LoadData.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        for (int i = 0; i < Messages_list.Count; i++)
        {
            Message_with_actions_Data new_m = new Message_with_actions_Data();
            new_m.time = Messages_list[i].time;
            new_m.text = Messages_list[i].text;
            new_m.type = Messages_list[i].type;
            new_m.train_id = Messages_list[i].train_id;
            if (Messages_list[i].tc != null)
            {
                new_m.wagon_id = Messages_list[i].tc.wagon_id;
            }
            else
            {
                new_m.wagon_id = -1;
            }
            new_m.deletable = Messages_list[i].deletable;
            data.Messages_list.Add(new_m);
        }
    }

    /// <summary>
    /// Adds a type 2 entry that delete_all_messages and restart cannot remove, and overrides its
    /// time stamp with a fixed "00:00"; with a five-character time its text gets no extra indent in
    /// generate_messages.
    /// </summary>
    public void add_random_task()
    {
        string s = LocalDictionary.dictionary["random_task"];
        Messages_list.Add(new Message_with_actions(s, 2, false));
        Messages_list[Messages_list.Count - 1].time = "00:00";
    }

    /// <summary>
    /// Handler of the first button on a type 2 row: it clears the free train selection before
    /// opening the random task selection window.
    /// </summary>
    private void random_task_generate()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        controls.CTRL.ResetFreeTrainSelection();
        controls.CTRL.random_task_selection_window();
    }

    /// <summary>
    /// Handler of the second button on a type 2 row, which generate_messages shows only while a
    /// random task exists.
    /// </summary>
    private void random_task_activate()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        controls.CTRL.activate_random_task();
    }

    /// <summary>
    /// Reports a train event in free hunt mode only and returns at once in any other mode. The type
    /// picks the text and the mode that must be on: 0 needs crane mode, 1 needs crane mode or AI
    /// breakdowns, 2 needs AI breakdowns, and any other type adds nothing. Each "#" in the
    /// localized text is replaced by the train id, so with id 7 "#" becomes "7". Each accepted
    /// event is stored as message type 1 with its train and also shown as a screen message; the
    /// panel is not redrawn.
    /// </summary>
    public void crash_info(int train_id, TrainCollisionMain tc, byte type)
    {
        if (!controls.CTRL.free_hunt_mode)
        {
            return;
        }

        string text = "";
        switch (type)
        {
            case 0:
                if (controls.CTRL.crane_mode)
                {
                    text = LocalDictionary.dictionary["train_crashed"];
                    text = text.Replace("#", train_id.ToString());
                    Messages_list.Add(new Message_with_actions(text, 1, train_id, tc));
                    ScreenMessages.SM.AddScreenMessage(text, 1);
                }
                break;
            case 1:
                if (controls.CTRL.crane_mode || controls.CTRL.AI_trains_breakdown)
                {
                    text = LocalDictionary.dictionary["needs_to_electric"];
                    text = text.Replace("#", train_id.ToString());
                    Messages_list.Add(new Message_with_actions(text, 1, train_id, tc));
                    ScreenMessages.SM.AddScreenMessage(text, 1);
                }
                break;
            case 2:
                if (controls.CTRL.AI_trains_breakdown)
                {
                    text = LocalDictionary.dictionary["needs_to_transport"];
                    text = text.Replace("#", train_id.ToString());
                    Messages_list.Add(new Message_with_actions(text, 1, train_id, tc));
                    ScreenMessages.SM.AddScreenMessage(text, 1);
                }
                break;
            default:
                return;
        }
    }

    public void show_collided_train_on_map(int train_id)
    {
        // Нажатие на кнопку "Показать на карте" у поезда с запросом на столкновение
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        // Takes the first message with this train id, so when one train has two messages the
        // earlier one's train reference is used.
        int ind = Messages_list.FindIndex(x => x.train_id == train_id);
        controls.CTRL.set_target_to_collided_train_and_show(Messages_list[ind].tc);
    }

    public void show_snow_on_map()
    {
        // Нажатие на кнопку "Показать на карте" у цели снега
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        controls.CTRL.set_target_to_snow_and_show();
    }

    public void show_raildirt_on_map()
    {
        // Нажатие на кнопку "Показать на карте" у цели загрязнения рельсов
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        controls.CTRL.set_target_to_raildirt_and_show();
    }

    /// <summary>
    /// Writes the four mode flags back to controls.CTRL and syncs each lamp, without the sounds and
    /// screen messages of the toggles. The track damage button is only ever shown here and never
    /// hidden, so a button that Start hid stays hidden when the flag is false.
    /// </summary>
    public void SetParamsAfterLoad(bool crane_mode, bool AI_trains_breakdown, bool train_breakdown, bool track_damage)
    {
        //Установка параметров после загрузки
        controls.CTRL.crane_mode = crane_mode;
        crane_mode_lamp.SetActive(crane_mode);
        controls.CTRL.AI_trains_breakdown = AI_trains_breakdown;
        ai_breakdown_mode_lamp.SetActive(AI_trains_breakdown);
        controls.CTRL.train_breakdown = train_breakdown;
        breakdown_mode_lamp.SetActive(train_breakdown);
        controls.CTRL.track_damage_mode = track_damage;
        track_damage_mode_lamp.SetActive(track_damage);

        if (track_damage)
        {
            track_damage_mode.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Flips crane mode. The message for turning it off stays 3 seconds and the one for turning it
    /// on 5 seconds, the same pattern as the other toggles.
    /// </summary>
    public void toggle_crane_mode()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (controls.CTRL.crane_mode)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_cranemodeoff"], 0, 3f);
            controls.CTRL.crane_mode = false;
            crane_mode_lamp.SetActive(false);
        }
        else
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_cranemode"], 0, 5f);
            controls.CTRL.crane_mode = true;
            crane_mode_lamp.SetActive(true);
        }
    }

    public void toggle_ai_breakdown_mode()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (controls.CTRL.AI_trains_breakdown)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_aibreakdownmodeoff"], 0, 3f);
            controls.CTRL.AI_trains_breakdown = false;
            ai_breakdown_mode_lamp.SetActive(false);
        }
        else
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_aibreakdownmode"], 0, 5f);
            controls.CTRL.AI_trains_breakdown = true;
            ai_breakdown_mode_lamp.SetActive(true);
        }
    }

    /// <summary>
    /// Unlike the other toggles, turning breakdowns on also starts controls.CTRL's breakdown
    /// coroutine, hosted on this component, so its lifetime follows this object.
    /// </summary>
    public void toggle_breakdown_mode()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (controls.CTRL.train_breakdown)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownmodeoff"], 0, 3f);
            controls.CTRL.train_breakdown = false;
            breakdown_mode_lamp.SetActive(false);
        }
        else
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownmode"], 0, 5f);
            controls.CTRL.train_breakdown = true;
            breakdown_mode_lamp.SetActive(true);
            StartCoroutine(controls.CTRL.Breakdown_Coroutine());
        }
    }

    /// <summary>
    /// Hides the whole track damage button, not only its lamp.
    /// </summary>
    public void disable_track_damage_mode()
    {
        track_damage_mode.gameObject.SetActive(false);
    }

    public void toggle_track_damage_mode()
    {
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (controls.CTRL.track_damage_mode)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_trackdamagemodeoff"], 0, 3f);
            controls.CTRL.track_damage_mode = false;
            track_damage_mode_lamp.SetActive(false);
        }
        else
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_trackdamagemode"], 0, 5f);
            controls.CTRL.track_damage_mode = true;
            track_damage_mode_lamp.SetActive(true);
        }
    }

    public void add_message(string text, int type)
    {
        //Добавление сообщения
        Messages_list.Add(new Message_with_actions(text, type));
    }

    /// <summary>
    /// Drops every deletable message but, unlike delete_all_messages, does not redraw the panel.
    /// </summary>
    public void restart()
    {
        Messages_list.RemoveAll(x => x.deletable);
    }

    /// <summary>
    /// The index is the list position captured when the row was built. The panel is rebuilt
    /// afterwards so row indices and button handlers match the shortened list.
    /// </summary>
    public void delete_message(int index)
    {
        //Удаление сообщения
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (Messages_list.Count != 0)
        {
            Messages_list.RemoveAt(index);
            generate_messages();
        }
    }

    /// <summary>
    /// Non-deletable entries, such as the random task entry, survive. The panel is redrawn so the
    /// freed rows are hidden.
    /// </summary>
    public void delete_all_messages()
    {
        //Удаление всех сообщений
        AudioManager.AM.Play_UI_Sound_Unpaused(AudioManager.AM.menu_click);
        if (Messages_list.Count != 0)
        {
            Messages_list.RemoveAll(x => x.deletable);
            generate_messages();
        }
    }

    public void move_down_invoke()
    {
        //Запуск сопрограммы прокручивания окна сообщений вниз
        StartCoroutine("move_down");
    }

    /// <summary>
    /// Waits one frame first so the content size reflects newly added rows. Each frame, anim grows
    /// by unscaled time, so the scroll takes about one second even while the game is paused.
    /// SmoothStep eases pos.y from its current value toward the content height, and as anim reaches
    /// 1 the position lands on that height. Nothing moves when the content height is zero or less.
    /// </summary>
    public System.Collections.IEnumerator move_down()
    {
        //Сопрограмма прокручивания окна сообщений вниз
        yield return null;
        float anim = 0;
        if (rect.sizeDelta.y > 0)
        {
            while (anim < 1)
            {
                anim += Time.unscaledDeltaTime;
                pos.y = Mathf.SmoothStep(pos.y, rect.sizeDelta.y, anim);
                rect.localPosition = pos;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Rebuilds the panel from Messages_list: it grows the pool when there are more messages than
    /// rows, fills each row, wires its buttons by type, then hides unused rows. Children 2 and 3 of
    /// a row are its two buttons. Listeners are removed before new ones are added so reused rows do
    /// not keep handlers from an earlier pass.
    /// </summary>
    public void generate_messages()
    {
        //Создание сообщений
        Vector2 off = UI_messages[0].transform.GetChild(1).GetComponent<RectTransform>().offsetMin;
        int mes_long;
        int crash_mes_index = -1;
        int snow_message_index = -1;

        // In free hunt mode these hold the last index of a type 3 and of a type 4 message, so only
        // the last row of each type can get a show on map button. Outside that mode they stay -1
        // and no row gets one.
        if (controls.CTRL.free_hunt_mode)
        {
            for (int k = 0; k < Messages_list.Count; k++)
            {
                if (Messages_list[k].type == 3)
                {
                    crash_mes_index = k;
                }
                if (Messages_list[k].type == 4)
                {
                    snow_message_index = k;
                }
            }
        }

        for (int i = 0; i < Messages_list.Count; i++)
        {
            // The list has outgrown the pool, so a new row is cloned from the template under the
            // same parent. Here i equals UI_messages.Count, so the new row lands at index i.
            if (i >= UI_messages.Count)
            {
                UI_messages.Add(Instantiate(UI_messages[0]));
                UI_messages[i].transform.SetParent(UI_messages[0].transform.parent);
                UI_messages[i].transform.position = UI_messages[0].transform.position;
                UI_messages[i].transform.localScale = UI_messages[0].transform.localScale;
            }

            UI_messages[i].transform.GetChild(0).GetComponent<Text>().text = Messages_list[i].time;
            UI_messages[i].transform.GetChild(1).GetComponent<Text>().text = Messages_list[i].text;
            UI_messages[i].SetActive(true);
            // Longer time strings push the text right by 18 units per character beyond five,
            // counting at most ten extra characters: "00:00" gives 0, while "1:00:00" gives 2 and
            // an offset of 36.
            mes_long = Mathf.Clamp(Messages_list[i].time.Length - 5, 0, 10);
            off.x = offsetMinStart.x + 18 * mes_long;
            UI_messages[i].transform.GetChild(1).GetComponent<RectTransform>().offsetMin = off;
            // Copy of the loop counter. The lambdas capture this per-iteration variable, because
            // capturing i itself would leave every button with the counter's final value.
            int index = i;
            switch (Messages_list[i].type)
            {
                case 0:
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { delete_message(index); });
                    UI_messages[i].transform.GetChild(2).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(false);
                    break;
                // A train event row gets a show on map button only when the train has collided or
                // its dt component is off, its object is active, its collision_type is not 0, and
                // crane or AI breakdown mode is on. The break inside skips the line that hides the
                // button.
                case 1:
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { delete_message(index); });
                    UI_messages[i].transform.GetChild(2).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
                    if (Messages_list[i].tc.collided || !Messages_list[i].tc.dt.enabled)
                    {
                        if (Messages_list[i].tc.gameObject.activeSelf)
                        {
                            if (Messages_list[i].tc.collision_type != 0)
                            {
                                if (controls.CTRL.crane_mode || controls.CTRL.AI_trains_breakdown)
                                {
                                    // The button looks the message up again by train id when
                                    // clicked, not by row index.
                                    int id = Messages_list[i].train_id;
                                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(true);
                                    UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
                                    UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { show_collided_train_on_map(id); });
                                    UI_messages[i].transform.GetChild(3).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["show_on_map"];
                                    break;
                                }
                            }
                        }
                    }
                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(false);
                    break;
                // Random task row: the first button opens a new task selection and is labelled
                // "new" rather than delete.
                case 2:
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { random_task_generate(); });
                    UI_messages[i].transform.GetChild(2).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["new"];
                    if (controls.CTRL.checked_random_task_exist())
                    {
                        UI_messages[i].transform.GetChild(3).gameObject.SetActive(true);
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { random_task_activate(); });
                        UI_messages[i].transform.GetChild(3).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["activate_message"];
                        break;
                    }
                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(false);
                    break;
                // Type 3 rows offer the snow target, and type 4 rows the rail dirt target, only
                // when the second-to-last target's completeTime is below -99 and the row is the
                // last of its type.
                case 3:
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { delete_message(index); });
                    UI_messages[i].transform.GetChild(2).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
                    if (controls.CTRL.targets[controls.CTRL.targets.Length - 2].completeTime < -99 && crash_mes_index == i)
                    {
                        UI_messages[i].transform.GetChild(3).gameObject.SetActive(true);
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { show_snow_on_map(); });
                        UI_messages[i].transform.GetChild(3).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["show_on_map"];
                        break;
                    }
                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(false);
                    break;
                case 4:
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    UI_messages[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { delete_message(index); });
                    UI_messages[i].transform.GetChild(2).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
                    if (controls.CTRL.targets[controls.CTRL.targets.Length - 2].completeTime < -99 && snow_message_index == i)
                    {
                        UI_messages[i].transform.GetChild(3).gameObject.SetActive(true);
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
                        UI_messages[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { show_raildirt_on_map(); });
                        UI_messages[i].transform.GetChild(3).GetComponentInChildren<Text>().text = LocalDictionary.dictionary["show_on_map"];
                        break;
                    }
                    UI_messages[i].transform.GetChild(3).gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }
        // Rows beyond the message count are hidden, not destroyed, so the next pass can reuse
        // them.
        for (int i = Messages_list.Count; i < UI_messages.Count; i++)
        {
            UI_messages[i].SetActive(false);
        }
    }

    /// <summary>
    /// A second instance destroys the earlier component and takes over MES.
    /// </summary>
    private void Start()
    {
        if (MES != null)
        {
            Destroy(MES);
            MES = this;
        }
        else
        {
            MES = this;
        }

        pos = Vector3.zero;
        UI_messages = new List<GameObject>();

        // Every UI lookup below depends on this exact Canvas hierarchy and these object names; a
        // renamed object makes Find return null.
        Transform tr = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Scroll View");
        height = tr.GetComponent<RectTransform>().rect.height;
        rect = tr.transform.Find("Viewport").transform.Find("Content").GetComponent<RectTransform>();
        UI_messages.Add(tr.transform.Find("Viewport").transform.Find("Content").transform.Find("Message").gameObject);

        GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_DELETE_MESSAGES").GetComponentInChildren<Button>().onClick.AddListener(delete_all_messages);
        track_damage_mode = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_TRACK_DAMAGE_MODE").gameObject;

        // Read from the template before any clone exists, so it is the unshifted layout.
        offsetMinStart = UI_messages[0].transform.GetChild(1).GetComponent<RectTransform>().offsetMin;

        // Outside free hunt mode the mode buttons are hidden and no lamps are assigned.
        if (controls.CTRL.free_hunt_mode)
        {
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_CRANE_MODE_v2").GetComponentInChildren<Button>().onClick.AddListener(toggle_crane_mode);
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_AI_BREAKDOWN_MODE").GetComponentInChildren<Button>().onClick.AddListener(toggle_ai_breakdown_mode);
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_BREAKDOWN_MODE").GetComponentInChildren<Button>().onClick.AddListener(toggle_breakdown_mode);
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_TRACK_DAMAGE_MODE").GetComponentInChildren<Button>().onClick.AddListener(toggle_track_damage_mode);

            crane_mode_lamp = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_CRANE_MODE_v2").transform.Find("Image_CRANE_MODE_lamp").gameObject;
            ai_breakdown_mode_lamp = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_AI_BREAKDOWN_MODE").transform.Find("Image_AI_BREAKDOWN_MODE_lamp").gameObject;
            breakdown_mode_lamp = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_BREAKDOWN_MODE").transform.Find("Image_BREAKDOWN_MODE_lamp").gameObject;
            track_damage_mode_lamp = GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_TRACK_DAMAGE_MODE").transform.Find("Image_TRACK_DAMAGE_MODE_lamp").gameObject;

            crane_mode_lamp.SetActive(false);
            ai_breakdown_mode_lamp.SetActive(false);
            breakdown_mode_lamp.SetActive(false);
            track_damage_mode_lamp.SetActive(false);

            // When mission_complete_value is below 20, the track damage button starts hidden.
            if (controls.CTRL.mission_complete_value < 20)
            {
                GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_TRACK_DAMAGE_MODE").gameObject.SetActive(false);
            }
        }
        else
        {
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_CRANE_MODE_v2").gameObject.SetActive(false);
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_AI_BREAKDOWN_MODE").gameObject.SetActive(false);
            GameObject.Find("Canvas").transform.Find("Panel_Messages").transform.Find("Image_BREAKDOWN_MODE").gameObject.SetActive(false);
            track_damage_mode.SetActive(false);
        }

        // Pre-creates rows 1 to 14 so the first 15 messages need no cloning. Each clone copies the
        // template's world position and scale after reparenting.
        for (int i = 1; i < UI_num; i++)
        {
            UI_messages.Add(Instantiate(UI_messages[0]));
            UI_messages[i].transform.SetParent(UI_messages[0].transform.parent);
            UI_messages[i].transform.position = UI_messages[0].transform.position;
            UI_messages[i].transform.localScale = UI_messages[0].transform.localScale;
        }
    }

    private void Update()
    {

    }

    // Класс компонента сообщения

    public class Message_with_actions
    {
        /// <summary>
        /// Stored as a display string; its length sets the text indent in generate_messages.
        /// </summary>
        public string time;         //Время в которое появилось сообщение
        public string text;         //Текст сообщения
        /// <summary>
        /// In generate_messages, 0 is a plain row, 1 a train event, 2 the random task, and 3 and 4
        /// rows that can show a map target. Other values get no button setup.
        /// </summary>
        public int type;            //Тип сообщения
        /// <summary>
        /// -1 when the message has no train.
        /// </summary>
        public int train_id;        //ID поезда с запросом на столкновение
        public TrainCollisionMain tc; //Ссылка на поезд с запросом на столкновение
        /// <summary>
        /// When false, the message survives delete_all_messages and restart.
        /// </summary>
        public bool deletable;        //Can be deleted or not

        public Message_with_actions(string maintext, int message_type)
        {
            text = maintext;
            type = message_type;
            train_id = -1;
            deletable = true;
            time = controls.CTRL.get_current_time();
        }

        /// <summary>
        /// Used by LoadData, which sets every field itself.
        /// </summary>
        public Message_with_actions()
        {
            
        }

        public Message_with_actions(string maintext, int message_type, bool can_be_deleted)
        {
            text = maintext;
            type = message_type;
            train_id = -1;
            deletable = can_be_deleted;
            time = controls.CTRL.get_current_time();
        }

        /// <summary>
        /// Train event form; SaveData turns the stored train reference into a wagon id.
        /// </summary>
        public Message_with_actions(string maintext, int message_type, int crashed_train_id, TrainCollisionMain traincollision)
        {
            text = maintext;
            type = message_type;
            train_id = crashed_train_id;
            tc = traincollision;
            deletable = true;
            time = controls.CTRL.get_current_time();
        }
    } 
}
