/*
 * Shows short messages on a banner panel, queued in a ring buffer of `message_num` slots.
 * AddScreenMessage writes into the slot after `last_added_message` and starts the Display_Messages
 * coroutine if it is not running. The coroutine advances `cur_message` until it catches up,
 * resizing the panel to each text and cross-fading between two Text elements. It then hides the
 * panel, and restarts itself if messages arrived meanwhile. The indices and buffer are saved and
 * loaded through IDataPersistence. All waits use unscaled time, so messages keep playing while the
 * game is paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenMessages : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// Buffer size; it must be set before Awake, which allocates the buffer from it.
	/// </summary>
	public int message_num = 10;
	public static ScreenMessages SM;

	/// <summary>
	/// The two indices are equal when nothing is left to show. `cur_message` is the last slot shown
	/// and `last_added_message` the last slot written.
	/// </summary>
	private int cur_message = 0;
	private int last_added_message = 0;
	/// <summary>
	/// Counts consecutive adds that repeat the last written text. It is reset only when a display
	/// run ends.
	/// </summary>
	private int repeat_text_count = 0;
	private Message[] messages;
	private bool message_coroutine;  

	private GameObject PanelPlashka;
	/// <summary>
	/// Index of the Text element showing the current message; it is swapped for each new message so
	/// the old one can fade out.
	/// </summary>
	private int cur_text = 1;
	private Vector3 scale = new Vector3(1, 1, 1);
	private Vector3 scaleanim = new Vector3(1, 1, 1);
	private Color default_text_color = new Color(9f / 255f, 61f / 255f, 45f / 255f, 1);
	private Color warning_text_color = new Color(1, 0, 0, 1);

	private controls ctrl;

	private Image plashka;
	private Text[] text = new Text[2];

	// ---------------------------------------
	private void OnDestroy()
	{
		if (SM == this)
		{
			SM = null;
		}
	}

    // ---------------------------------------
	// Загрузка состояния
    public void LoadData(ref GameData data)
	{
		cur_message = data.cur_message;
		last_added_message = data.last_added_message;
		messages = data.messages;
		if (!message_coroutine)
		{
			// Starts display so that any unshown entries in the loaded buffer are played.
			StartCoroutine("Display_Messages");
		}
	}

	// Сохранение состояния
	public void SaveData(ref GameData data)
	{
		data.cur_message = cur_message;
		data.last_added_message = last_added_message;
		data.messages = messages;
	}

    // ---------------------------------------
    void Awake()
	{
		//singleton
		if (SM != null)
			Destroy(SM);
		SM = this;

		// Начало
		messages = new Message[message_num];
		// Filled with empty messages so the text comparison in AddScreenMessage never meets a null
		// entry.
		for (int i = 0; i < message_num; i++)
		{
			messages[i] = new Message("", 0, 0);
		}

		// Элементы панели сообщений
		PanelPlashka = GameObject.Find("Panel_Plashka");
		plashka = GameObject.Find("Image_SCREEN_MESSAGE").GetComponent<Image>();
		text[0] = GameObject.Find("Text_SCREEN_MESSAGE_1").GetComponent<Text>();
		text[1] = GameObject.Find("Text_SCREEN_MESSAGE_2").GetComponent<Text>();

		// Управление
		ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
	}

	// Начальное состояние панели сообщений
	public void Start()
	{
		StopCoroutine("Display_Messages");
		message_coroutine = false;
		repeat_text_count = 0;
		plashka.CrossFadeAlpha(0, 0, true);
		// Both indices on the last slot means the queue is empty, and the first add wraps to slot
		// 0 (for 10 slots: 9 + 1 = 10, which becomes 0).
		last_added_message = message_num - 1;
		cur_message = message_num - 1;
		text[0].CrossFadeAlpha(0, 0, true);
		text[1].CrossFadeAlpha(0, 0, true);
		PanelPlashka.SetActive(false);

		Vector2 v = text[0].rectTransform.sizeDelta;
		// Text width is the canvas width minus 100. Display_Messages uses it as the widest a
		// message may be drawn.
		v.x = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width - 100;
		text[0].rectTransform.sizeDelta = v;
		text[1].rectTransform.sizeDelta = v;
	}


	// ---------------------------------------
	// Работает ли показ сообщений
	public bool MessageCoroutineWorking()
	{
		return message_coroutine;
	}

    // выводит сообщение
    public void AddScreenMessage(string message, int type = 0, float displaytime = 5f, bool add_to_message_history = true)
	{
		// A repeat of the last written text is not sent to the message history. From the third
		// identical add in one display run onward it is dropped: counts 0 and 1 pass, 2 fails the
		// check below.
		if (message == messages[last_added_message].message)
		{
			repeat_text_count++;
		}
		else if (add_to_message_history)
		{
            Messages.MES.add_message(message, 0);
        }

		if (repeat_text_count < 2)
		{
			last_added_message++;
			// Wraps the write index back to slot 0 past the end of the buffer.
			last_added_message = last_added_message < message_num ? last_added_message : 0;
			messages[last_added_message].message = message;
			messages[last_added_message].type = type;
			messages[last_added_message].displaytime = displaytime;
			if (!message_coroutine)
			{
				StartCoroutine("Display_Messages");
			}
		}
	}

	// ---------------------------------------
	IEnumerator Display_Messages()
	{
		message_coroutine = true;

		float anim = 0;
		bool firsttime = false;
		bool textanim = false;

		// If the panel was hidden, this is a fresh run. Alpha and width start at zero, the panel
		// fades in, and `firsttime` makes the first message grow the panel from zero width.
		if (!PanelPlashka.activeInHierarchy)
		{
			PanelPlashka.SetActive(true);
			plashka.CrossFadeAlpha(0, 0, true);
			text[0].CrossFadeAlpha(0, 0, true);
			text[1].CrossFadeAlpha(0, 0, true);
			scale.x = 0;
			plashka.rectTransform.localScale = scale;
			firsttime = true;
			plashka.CrossFadeAlpha(1, 0.5f, true);
		}

		while (cur_message != last_added_message)
		{
			// The previous text decides whether the old line fades out or vanishes at once.
			String last_message = messages[cur_message].message;
			cur_message++;
			cur_message = cur_message < message_num ? cur_message : 0;

			// For electric trains the refuel message is skipped without any wait.
			if (ctrl.train.is_electric && messages[cur_message].message == LocalDictionary.dictionary["message_refuel"])
			{
				//пропускает сообщения
			}
			else {
				// анимация смены текста
				if (!firsttime)
				{
					if (messages[cur_message].message != last_message)
					{
						text[cur_text].CrossFadeAlpha(0, 0.5f, true);
					}
					else
					{
						text[cur_text].CrossFadeAlpha(0, 0, true);
					}
				}
				cur_text = cur_text == 0 ? 1 : 0;

				// установка цвета и отступов
				text[cur_text].text = messages[cur_message].message;
				text[cur_text].enabled = true;
				text[cur_text].color = (messages[cur_message].type == 0 ? default_text_color : warning_text_color);
				// Shrink factor when the text is wider than its box. Example: box 900, preferred
				// width 1200 gives 0.75, so the text counts as 900 wide. The panel scale is then
				// (900 + 160) / panel width, and `textscale` is the share covered by the text
				// alone.
				float textwidthscale = Mathf.Clamp01(text[cur_text].rectTransform.sizeDelta.x / text[cur_text].preferredWidth);
				scale.x = (text[cur_text].preferredWidth * textwidthscale + 160) / plashka.rectTransform.rect.width;
				float textscale = text[cur_text].preferredWidth * textwidthscale / plashka.rectTransform.rect.width;

				// The panel is resized only when the needed width differs from its current scale.
				if (scale.x != plashka.rectTransform.localScale.x)
				{
					// собственно смена размера панели, под определенный размер текста
					if (!firsttime)
					{
						yield return new WaitForSecondsRealtime(0.25f);
						anim = 0;
						textanim = false;
						while (anim < 1)
						{
							// Speed 2 makes each resize take about half a second of unscaled time.
							anim += Time.unscaledDeltaTime * 2;
							scaleanim.x = Mathf.SmoothStep(plashka.rectTransform.localScale.x, scale.x, anim);
							plashka.rectTransform.localScale = scaleanim;
							// The new text fades in once the growing panel is wider than the text.
							if (scaleanim.x > textscale)
							{
								if (!textanim)
								{
									text[cur_text].CrossFadeAlpha(1, 0.5f, true);
									textanim = true;
								}
							}
							yield return null;
						}
					}
					else
					{
						anim = 0;
						textanim = false;
						while (anim < 1)
						{
							anim += Time.unscaledDeltaTime * 2;
							scaleanim.x = Mathf.SmoothStep(0, scale.x, anim);
							plashka.rectTransform.localScale = scaleanim;
							if (scaleanim.x > textscale)
							{
								if (!textanim)
								{
									text[cur_text].CrossFadeAlpha(1, 0.5f, true);
									textanim = true;
								}
							}
							yield return null;
						}
					}

					// Snaps to the exact target after the eased animation.
					plashka.rectTransform.localScale = scale;
				}
				else
				{
					if (!firsttime)
					{
						// Same width as before, so the text is shown instantly.
						text[cur_text].CrossFadeAlpha(1, 0, true);
					}
				}

				// сброс на первый раз в начале
				firsttime = false;
				// ждет по таймеру
				yield return new WaitForSecondsRealtime(messages[cur_message].displaytime);
			}
		}

		// скрывает все
		text[cur_text].CrossFadeAlpha(0, 0.5f, true);
		// Short gap between fading the text and collapsing the panel.
		yield return new WaitForSecondsRealtime(0.2f);
		plashka.CrossFadeAlpha(0, 0.5f, true);

		anim = 0;
		while (anim < 1)
		{
			anim += Time.unscaledDeltaTime * 2;
			scaleanim.x = Mathf.SmoothStep(scale.x, 0, anim);
			plashka.rectTransform.localScale = scaleanim;
			yield return null;
		}
		PanelPlashka.SetActive(false);

		repeat_text_count = 0;
		message_coroutine = false;
		// Messages added during the hide animation start a new run; the check comes after the flag
		// is cleared, so the restart is not blocked.
		if (cur_message != last_added_message)
		{
			StartCoroutine("Display_Messages");
		}
	}
}
