/*
 * Sits on the trigger object that Pereezd creates and reports each collider tagged wagon through
 * pereezd.TrainInside on enter and on every stay. While the Pereezd object is inactive, it runs
 * its own 5 s check, which calls TrainOutside after a period with no wagon report. Save and load
 * are forwarded to the Pereezd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PereezdExternalControl : MonoBehaviour, IDataPersistence
{
    public Pereezd pereezd;
    WaitForSeconds checkPeriod = new WaitForSeconds(5);
    /// <summary>
    /// Keeps a second check from starting while one is pending.
    /// </summary>
    bool check_inside_runninng = false;
    public bool trainInside=false;
    public void LoadData(ref GameData data)
    {
        
        pereezd.LoadData(ref data);
        // Drops any pending check and starts a fresh one, so the block is released unless a wagon
        // reports within the wait.
        StopAllCoroutines();
        check_inside_runninng = false;
        RunCheck();
    }

    public void SaveData(ref GameData data)
    {
        pereezd.SaveData(ref data);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("wagon"))
        {
            pereezd.TrainInside();
            trainInside = true;
            if (!pereezd.gameObject.activeInHierarchy && !check_inside_runninng) StartCoroutine(CheckIfTrainInside());
        }
    }
        
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("wagon"))
        {
            pereezd.TrainInside();
            trainInside = true;
            if (!pereezd.gameObject.activeInHierarchy && !check_inside_runninng)StartCoroutine(CheckIfTrainInside());
        }
    }

    IEnumerator CheckIfTrainInside()
    {
        check_inside_runninng = true;
        yield return checkPeriod;
        while (trainInside)
        {
            trainInside = false;
            yield return checkPeriod;
        }
        if (!trainInside) pereezd.TrainOutside();
        check_inside_runninng = false;
    }

    public void RunCheck()
    {
        if (!check_inside_runninng) StartCoroutine(CheckIfTrainInside());
    }
    private void OnDestroy()
    {
        // Tells the Pereezd not to call RunCheck any longer.
        pereezd.externalControlNotDestroyed = false;
    }
}
