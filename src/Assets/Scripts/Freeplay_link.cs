/*
 * Holds the settings for a free-play run: task, train and its variants, difficulty, season, time
 * of day and a file to load.
 */
using UnityEngine;

public class Freeplay_link : MonoBehaviour {
    public string task;
    public string train;
    public int train_color_version = 0;
    public int train_power_type = 0;
    public int difficulty = 0;
    public int season = 0;
    public int time_of_day = 0;
    public int sediment = 0;
    public string loadFromFile = "";
}
