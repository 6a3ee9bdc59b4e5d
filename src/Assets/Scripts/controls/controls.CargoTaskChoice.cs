/*
 * Chooses how to generate a cargo task for the current free train, and spins two UI indicators
 * while work runs. If freehunt_target_slots_last_index is above 3, a yes/no dialog chooses between
 * the multistage generator and the single-stage one; otherwise the single-stage one runs directly.
 * Both launchers start their coroutine only while generate_random_task_running is false, so a
 * request made while generation runs starts nothing new. The busy indicator spins while that flag
 * stays set; the load indicator spins while its rect's object stays active, and
 * DisableLoadIndicator ends that.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;

public partial class controls : MonoBehaviour, IDataPersistence {

    private void ChooseCargoTaskType()
    {
        if (freehunt_target_slots_last_index>3)
        {
            // The first callback passed is the multistage generator and the second is the
            // single-stage one.
            dialog_window(LocalDictionary.dictionary["multistage"], LocalDictionary.dictionary["yes"], LocalDictionary.dictionary["no"],
            generate_random_complex_task_for_current_freetrain,
            generate_random_task_for_current_freetrain,
            true);
        }
        else
        {
            generate_random_task_for_current_freetrain();
        }
        close_dialog_window_v2();
        target_wagons_indicator.Hide();
    }
    private void generate_random_task_for_current_freetrain()
    {
        
        if (!generate_random_task_running)
        {
            StartCoroutine(generate_random_task());
        }
        target_wagons_indicator.Hide();
        close_dialog_window();
    }

    private IEnumerator ShowBusyIndicator() // Анимация крутящегося индикатора
    {
        // Waits one frame before checking the flag, so the indicator appears only if generation is
        // still running by then.
        yield return null;
        if ((!busy_indicator.enabled) && generate_random_task_running)
        {
            busy_indicator_color.a = 0.5f;
            busy_indicator.enabled = true;
            busy_indicator.color = busy_indicator_color;
        }
        while (generate_random_task_running)
        {
            // Fill swings between 0.15 and 0.85 (0.5 ± 0.35), one cycle about every 2.1 seconds;
            // rotation is 500 degrees per second clockwise.
            busy_indicator.fillAmount = 0.5f + Mathf.Sin(Time.realtimeSinceStartup * 3f) * 0.35f;
            // Нужно всегда крутить с одинаковой скоростью, в том числе когда есть малые fps
            busy_indicator_rect.rotation = Quaternion.Euler(0, 0, -Time.realtimeSinceStartup * 500);
            yield return null;
        }
        if (busy_indicator.enabled)
        {
            busy_indicator.enabled = false;
        }
    }
    private IEnumerator AnimateLoadIndicator() // Анимация крутящегося индикатора
    {
        load_indicator.gameObject.SetActive(false);
        yield return delay_halfsec_realtime;
        // If the rect was deactivated during the wait, the indicator is never shown, so short
        // loads show nothing.
        if (load_indicator_rect.gameObject.activeSelf)
        {
            load_indicator.gameObject.SetActive(true);
            while (load_indicator_rect.gameObject.activeSelf)
            {
                load_indicator.fillAmount = 0.5f + Mathf.Sin(Time.realtimeSinceStartup * 3f) * 0.35f;
                load_indicator_rect.rotation = Quaternion.Euler(0, 0, -Time.realtimeSinceStartup * 500);
                yield return null;
            }
            load_indicator.gameObject.SetActive(false);
        }
    }
    public void DisableLoadIndicator() // Прямое отключение
    {
        load_indicator_rect.gameObject.SetActive(false);
    }
    private void generate_random_complex_task_for_current_freetrain()
    {
        if (!generate_random_task_running)
        {
            StartCoroutine(generate_random_complex_task(0, 0));
        }
        target_wagons_indicator.Hide();
        close_dialog_window();
    }
}
