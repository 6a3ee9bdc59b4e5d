/*
 * Switches a tile's child objects on or off, either all at once or spread over several frames.
 * init must run first, because it caches the children and sets the per-frame batch sizes. The
 * delayed methods flip curenable_status, reset index and enable the component. Update then
 * switches the children in batches and disables itself when it reaches the end. The immediate
 * methods set every child at once and turn Update off.
 */
using UnityEngine;
using System.Collections;

public class TileEnable : MonoBehaviour
{

    [System.NonSerialized]
    public bool curenable_status = true;
    private GameObject[] child;
    private int step; // переменная, объвляем в классе
    private int step_enable;
    private int step_disable;
    private int counter=0; // переменная, объвляем в классе
    private int index=0;
    private int objCount;
    private static  int number_of_objects_to_display_without_Update=3;

    public void init()
    {
        child = new GameObject[gameObject.transform.childCount];

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            child[i] = gameObject.transform.GetChild(i).gameObject;
        };
        // Enabling switches about one eightieth of the children per frame, and at least one; with
        // 400 children that is 5 per frame, or 80 frames in total.
        step_enable = child.Length / 80;
        if (step_enable == 0)
        {
            step_enable = 1;
        };
        // Disabling uses an eighth of the enable batch, and at least one; with 400 children, 5 >>
        // 3 is 0, which becomes 1, so disabling takes 400 frames.
        step_disable = step_enable >> 3;
        if (step_disable == 0)
        {
            step_disable = 1;
        };
        step = step_enable;
        objCount = child.Length;
    }

    public void disable()
    {
        curenable_status = false;
        for (int i=0; i < objCount; i++)
        {
           child[i].SetActive(curenable_status);
        };
        // Turning the component off stops any batch in progress, so Update cannot later overwrite
        // the states just set.
        enabled = false;
    }
    public void enable()
    {
        curenable_status = true;
        for (int i = 0; i < objCount; i++)
        {
            child[i].SetActive(curenable_status);
        };
        enabled = false;
    }

    public void enable_with_check()
    {
        // Nothing happens when the tile is already enabled, so repeated calls don't touch every
        // child again.
        if (!curenable_status)
        {
            curenable_status = true;
            for (int i = 0; i < objCount; i++)
            {
                child[i].SetActive(curenable_status);
            };
            enabled = false;
        }
    }

    public void disable_delayed()
    {
        if (curenable_status)
        {
            // index restarts at 0, so a reversal in the middle of a batch still walks every child
            // with the new state.
            index = 0;
            curenable_status = false;
            // Tiles with up to three children are switched at once, without waking Update.
            if (objCount <= number_of_objects_to_display_without_Update)
            {
               for (int i=0; i < objCount; i++)
               {
                  child[i].SetActive(curenable_status);
               };
               return;
            }
            enabled = true;
        }
    }

    public void enable_delayed()
    {
        if (!curenable_status)
        {
            index = 0;
            curenable_status = true;
            if (objCount <= number_of_objects_to_display_without_Update)
            {
                for (int i = 0; i < objCount; i++)
                {
                  child[i].SetActive(curenable_status);
                }
                return;
            }
            enabled = true;
        }
    }

    IEnumerator enabledisable_delayed_coroutine()
    {
        for (int i = 0; i < child.Length; i++)
        {
            child[i].SetActive(curenable_status);
            if (i % step == 0)
            {
                yield return null;
            }
        }
    }

    void Update()
    {

            counter = 0;
            // Обработка очередной порции объектов 
            if (curenable_status)
            {
                step = step_enable;
            }
            else
            {
                step = step_disable;
            };

            // Each frame handles at most step children, starting at index; the step is read from
            // the current status, so it follows the latest delayed call.
            while ((counter < step) && (index < objCount))
            {
                child[index].SetActive(curenable_status);
                index += 1; // Сдвигаем индекс
                counter += 1;
            }
            // Проверяем сколько объектов обработано
            if (index >= objCount)
            {
                enabled = false; // Последний объект == обработка закончена
            }
    }
}
