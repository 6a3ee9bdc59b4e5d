/*
 * Drives the mission progress bar. Once per second it sets the fill to the number of targets
 * passed, plus a fraction for how much of the distance to the current target has been covered,
 * divided by the counted targets. The distance comes from the on-screen target arrow and the
 * target numbers from controls. Complete pins the bar full.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionProgress : MonoBehaviour
{
    //Класс индикатора прогресса выполнения задачи
    Signal_Arrow_on_screen sarrow;          //Ссылка на стрелку-указатель на цель
    controls control;                       //Ссылка на класс управления поездом
    Image mission_progress;                 //Компонент Image индикатора прогресса
    /// <summary>
    /// One shared one-second wait, reused by every yield.
    /// </summary>
    private WaitForSeconds mission_progress_delay = new WaitForSeconds(1f);
    float last_dist;                        //Расстояние до цели перед прошлым включением сопрограммы
    float dist_koef;                        //Коэф-т изменения в показаниях индикатора
    int last_target_num;                    //Пункт перед последним включением сопрограммы
    Vector3 last_target_pos;                // Last target position before routine turnon
    public bool mission_complete;

    private void Awake()
    {
        sarrow = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();
        control = GameObject.Find("Interface Camera").GetComponent<controls>();
        mission_progress = GameObject.Find("Image_MISSION_PROGRESS").GetComponent<Image>();
        // The coroutine waits a second before its first pass, so Start has set the baseline values
        // by then.
        StartCoroutine(ProgressUpdate());
    }

    public void Start()
    {
        mission_complete = false;
        // -100 ensures the first real target number differs from the stored one.
        last_target_num = -100;
        last_target_pos = sarrow.target_pos;
        last_dist = sarrow.target_dist;
        mission_progress.fillAmount = 0;
    }

    public void Complete()
    {
        mission_complete = true;
        mission_progress.fillAmount = 1;
    }

    IEnumerator ProgressUpdate()
    {
        //Сопрограмма обновляет данный индикатор
        yield return mission_progress_delay;
        while (true)
        {
            if (mission_complete)
            {
                mission_progress.fillAmount = 1;
            }
            else
            {
                // A new baseline is taken only when the target position, target number and
                // distance have all changed. After a further second the arrow recalculates, and
                // its values become the new reference.
                if (last_target_pos != sarrow.target_pos && last_target_num != control.currentTarget - control.target_shift_for_mission_progress && last_dist != sarrow.target_dist)
                {
                    yield return mission_progress_delay;
                    sarrow.Calculate_target_distance_Force();
                    last_target_num = control.currentTarget - control.target_shift_for_mission_progress;
                    last_target_pos = sarrow.target_pos;
                    last_dist = sarrow.target_dist;
                }
                // Fraction of the baseline distance covered, capped at 0.9 so a stage never fills
                // completely before the target changes; the 0.01 keeps the division defined at
                // zero. Example: 10 targets, shift 0, target 3 and a distance of 40 from a
                // baseline of 100 give about 0.6, so the fill is 3.6 / 10 = 0.36.
                dist_koef = Mathf.Clamp(1f - (sarrow.target_dist / (last_dist + 0.01f)), 0f, 0.9f);
                mission_progress.fillAmount = ((float)last_target_num + dist_koef) / (control.targets.Length - control.target_shift_for_mission_progress);
            }
            yield return mission_progress_delay;
        }
    }
}
