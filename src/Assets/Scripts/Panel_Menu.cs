/*
 * Runs the main menu: it sways the "Socseti" object and its child rects left and right every
 * frame, shows a localized one-button message panel and a two-button confirm dialog, and hides ad,
 * privacy and "Socseti" elements according to flags on Advertisment.AD. Awake caches the rects and
 * their starting x. Start must run before any dialog call, because it looks up the dialog widgets.
 * dialog_window sets escapeAction, which Escape runs while the dialog is open.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class Panel_Menu : MonoBehaviour
{
	bool started;
	GameObject dialog_panel;
	GameObject dialog_panel_single_button;
	GameObject dialog_message;
	CanvasGroup dialog_interface;
	Button dialog_btn1, dialog_btn2, dialog_close_btn, dialog_btn_single_button;
	Text 
		dialog_text,
		dialog_btn1_text, dialog_btn2_text,
		dialog_text_single_button, dialog_btn_text_single_button,
		dialog_message_text, dialog_message_button_text;
	UnityEngine.Events.UnityAction escapeAction;

	RectTransform[] socseti;
	Vector3[] position;
	float[] startX;

	void Awake()
	{
		// GetComponentsInChildren also returns the RectTransform on "Socseti" itself, so the
		// parent sways along with its children.
		socseti = GameObject.Find("Socseti").GetComponentsInChildren<RectTransform>();

		position = new Vector3[socseti.Length];
		startX = new float[socseti.Length];
		for( int i = 0; i < socseti.Length; i++ )
		{
			position[i] = ( Vector3 )( socseti[i].localPosition );
			startX[i] = socseti[i].localPosition.x;
		}
	}



	void Update()
	{
		for( int i = 0; i < socseti.Length; i++ )
		{
			// x is rebuilt from startX each frame, so it never drifts: amplitude 5, angular speed
			// 2.761 rad/s (period about 2.28 s), and each index is offset by 0.712345 s so the
			// rects move out of step. realtimeSinceStartup ignores Time.timeScale, so the motion
			// continues while the game is paused.
			position[i].x = startX[i] + ( Mathf.Sin( ( Time.realtimeSinceStartup + i * 0.712345f ) * 2.761f ) * 5f );
			socseti[i].localPosition = ( Vector3 ) position[i];
		}
	}




	public void Escape()
	{
		// For exit_window the chosen action is close_dialog_window, so pressing Escape on the quit
		// prompt cancels it instead of quitting.
		if( dialog_panel.activeSelf )
		{
			escapeAction();
			return;
		}
		Application.Quit();
	}





	void Start()
	{
		started = true;



		dialog_panel = GameObject.Find( "Canvas" ).transform.Find( "Panel_Dialog" ).gameObject;
		// GameObject.Find only returns active objects, so the panel is shown while its buttons and
		// texts are looked up and hidden again afterwards.
		dialog_panel.SetActive( true );
		dialog_interface = GameObject.Find( "Panel_Dialog" ).GetComponent<CanvasGroup>();
		dialog_close_btn = GameObject.Find( "Button_Close" ).GetComponent<Button>();
		dialog_btn1 = GameObject.Find( "Button_1" ).GetComponent<Button>();
		dialog_btn2 = GameObject.Find( "Button_2" ).GetComponent<Button>();
		dialog_text = GameObject.Find( "Text_Message" ).GetComponent<Text>();
		dialog_btn1_text = GameObject.Find( "Text_btn1" ).GetComponent<Text>();
		dialog_btn2_text = GameObject.Find( "Text_btn2" ).GetComponent<Text>();
		dialog_panel.SetActive( false );

		// Transform.Find also reaches inactive children, so the message panel needs no such
		// activation.
		dialog_message = GameObject.Find( "Canvas" ).transform.Find( "Panel_Message" ).gameObject;

		dialog_message_text = dialog_message.transform.Find( "Panel_Message_Text" ).GetComponent<Text>();
		dialog_message_button_text = dialog_message.transform.Find( "Panel_Message_Button" ).transform.Find( "Text_Panel_Message_Button" ).GetComponent<Text>();
	}





	public void DialogMessage( string text )
	{
		// The button label is read from LocalDictionary on every call, so it follows the current
		// language.
		dialog_message_button_text.text = LocalDictionary.dictionary["okay"];
		dialog_message_text.text = text;
		dialog_message.SetActive( true );
	}


	public void DialogMessageClose()
	{
		dialog_message.SetActive( false );
	}




	void dialog_window( string text , string button1_text, string button2_text, UnityAction btn1_event, UnityAction btn2_event, bool close_button, int escapeFunctionIndex )
	{
		bool closeEscaped = false;

		dialog_panel.SetActive( true );

		dialog_text.text = text;

		dialog_btn1_text.text = button1_text;
		dialog_btn2_text.text = button2_text;

		dialog_btn1.interactable = true;
		dialog_btn2.interactable = true;

		// Clearing first keeps handlers from an earlier dialog from firing too; the call removes
		// only listeners added in code.
		dialog_btn1.onClick.RemoveAllListeners();
		dialog_btn2.onClick.RemoveAllListeners();

		dialog_btn1.onClick.AddListener( btn1_event );
		dialog_btn2.onClick.AddListener( btn2_event );

		if( close_button )
		{
			dialog_close_btn.gameObject.SetActive( true );
			dialog_close_btn.onClick.RemoveAllListeners();
			dialog_close_btn.onClick.AddListener( close_dialog_window );
			escapeAction = close_dialog_window;
			closeEscaped = true;
		}
		else dialog_close_btn.gameObject.SetActive( false );

		// A close button always makes Escape close the dialog; otherwise index 0 maps Escape to
		// button 1, index 1 to button 2, and any other value leaves escapeAction as it was.
		if( !closeEscaped )
		switch( escapeFunctionIndex )
		{
			case 0: escapeAction = btn1_event; break;
			case 1: escapeAction = btn2_event; break;
		}



		dialog_interface.alpha = 1f;
		dialog_interface.interactable = true;
	}



	void close_dialog_window() { dialog_interface.alpha = 0f; dialog_interface.interactable = false; dialog_panel.SetActive( false ); }

	public void exit_window() { dialog_window( LocalDictionary.dictionary["quit"] ,
		LocalDictionary.dictionary["okay"] , LocalDictionary.dictionary["cancel"],
		exit, close_dialog_window, false, 1 ); }

	void exit() { Application.Quit(); }

	void OnEnable()
	{
		// OnEnable runs before Start on first activation, so the language is reapplied only on
		// later re-enables, after Start has set started.
		if( started ) GameObject.Find( "Canvas" ).GetComponent<LocalizeMain>().SetCurrentLanguage( LocalDictionary.CurrentLanguage );

		if( Advertisment.AD )
		{
			if( Advertisment.AD.IsSystemOrGameLanguageChinese() && GameObject.Find( "Button_Ad" ) ) GameObject.Find( "Button_Ad" ).SetActive( false );
			if( Advertisment.AD.noadv || Advertisment.AD.Is_Chinese )
			{
				if( GameObject.Find( "Button_Ad" ) ) GameObject.Find( "Button_Ad" ).SetActive( false );

				GameObject.Find( "Canvas" ).GetComponent<MenuPlayerPrefs>().SetVersionText();
				GameObject.Find( "Canvas" ).transform.Find("Panel_Settings_Menu").transform.Find("Button_Privacy_Protection_Settings").gameObject.SetActive( false );
			}
			if( Advertisment.AD.Is_Chinese || Advertisment.AD.For_Distribution )
			{
				if( GameObject.Find("Socseti") ) GameObject.Find("Socseti").SetActive(false);
				if( Advertisment.AD.For_Distribution ) GameObject.Find( "Canvas" ).transform.Find("Panel_Settings_Menu").transform.Find("Button_Privacy_Settings").gameObject.SetActive( false );
			}
		}
	}
}
