/*
 * Shows a smoothed frame rate, prefixed by the saved version number, in a strip at the top of the
 * screen, unless distribution mode is on. Awake sets up the label area and style. Start fills a
 * table of preformatted strings for rates 0 to 254. Update smooths the frame time, and OnGUI picks
 * a string from the table by the rounded rate.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0; //時間
    private Rect rect; //FPS表示用エリア
    private GUIStyle style; //画面表示用文字表示スタイル
    private string text; //FPS表示用文字
    private int fps; //FPS数値
    private float version;

    //文字表示時間を短縮するためにテーブルを作成
    private string[] cacheString;

    //1stUpdate
    void Awake()
    {
        //延長に伴うパフォーマンス表示削除
        if (Advertisment.AD != null && Advertisment.AD.For_Distribution)
        {
            enabled = false;
            return;
        }

        float aaa = 0;

        //バージョン
        version = PlayerPrefs.GetFloat("Version");

        //表示サイズ
        int width = Screen.width;
        int height = Screen.height;

        //エリア
        rect = new Rect(width / (42 - aaa), 0f, width, height * 2 / 100);

        //FPSスタイル
        style = new GUIStyle();
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = height * 2 / 100;
        style.normal.textColor = new Color(1f, 0.5f, 0.5f, 1f);
    }
    void Start()
    {
        //文字列表示時間短縮対応
        cacheString = new string[255];
        for (var i = 0; i < cacheString.Length; i++)
        {
            // Formats each possible rate once here, so OnGUI never builds a new string.
            cacheString[i] = version.ToString("0.000") + "   " + i.ToString("00");
        }
    }
    void Update()
    {
        //1フレームの時間を計測
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }
    void OnGUI()
    {
        //FPSを計算して表示
        //(1フレームの時間) →　(1秒あたりに換算).
        fps = (int)((1.0f / deltaTime) + 0.5f);
        //0未満にならない
        if (fps < 0)
        {
            fps = 0;
        }

        //int GC対応
        if (fps < cacheString.Length) text = cacheString[fps];
        else text = cacheString[cacheString.Length - 1];
        GUI.Label(rect, text, style);
    }
}
