/*
 * Keeps a pool of reusable train objects, each a GameObject holding a FreeTrain and a MainTrain
 * that share one pool index. Before a save is loaded, the pool is grown to the needed size and
 * each entry then takes its settings from the saved configuration at the same index. At runtime a
 * request reuses the first idle entry or grows the pool by one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;

public partial class controls : MonoBehaviour, IDataPersistence
{
    public void AddMaintrainToPoolBeforeLoad(int count)
    {
        // Each new entry takes the current pool count as its index, so indices stay consecutive:
        // with 2 pooled and count 5, indices 2, 3 and 4 are added.
        int cc = maintrainpool.Count;
        if (cc < count)
        {
            for (int i = 0; i < (count - cc); i++)
            {
                AddMaintrainToPool(maintrainpool.Count);
            }
        }
    }

    public void SetMaintrainPoolParamsBeforeLoad(ref GameData data)
    {
        int cmt = maintrainpool.Count;
        // Config entries are read by pool index, so the saved list needs at least as many entries
        // as the pool; call this after the pool has been grown.
        for (int i = 0; i < cmt; i++)
        {
            maintrainpool[i].is_electric = data.trainConfigurationData[i].is_electric;
            maintrainpool[i].electricity_type = data.trainConfigurationData[i].electricity_type;
            if (!maintrainpool[i].is_electric)
            {
                // A non-electric train always gets electricity type 0, whatever was saved.
                maintrainpool[i].electricity_type = 0;
            }
            maintrainpool[i].is_locomotive = data.trainConfigurationData[i].is_locomotive;
            maintrainpool[i].allow_connection = data.trainConfigurationData[i].allow_connection;
            maintrainpool[i].max_speed = data.trainConfigurationData[i].max_speed;
            maintrainpool[i].min_derail_accel = data.trainConfigurationData[i].min_derail_accel;
            maintrainpool[i].max_derail_accel = data.trainConfigurationData[i].max_derail_accel;
            maintrainpool[i].engine_force = data.trainConfigurationData[i].engine_force;
            maintrainpool[i].friction_force_at_max_speed = data.trainConfigurationData[i].friction_force_at_max_speed;
            maintrainpool[i].brake_force = data.trainConfigurationData[i].brake_force;
            maintrainpool[i].koef_air_resistance = data.trainConfigurationData[i].koef_air_resistance;
            maintrainpool[i].koef_friction = data.trainConfigurationData[i].koef_friction;
            maintrainpool[i].fuel_start = data.trainConfigurationData[i].fuel_start;
            maintrainpool[i].engine_sound = data.trainConfigurationData[i].engine_sound;
            maintrainpool[i].svistok_sound = data.trainConfigurationData[i].svistok_sound;
            maintrainpool[i].tifon_sound = data.trainConfigurationData[i].tifon_sound;
            maintrainpool[i].enginePitchMin = data.trainConfigurationData[i].enginePitchMin;
            maintrainpool[i].enginePitchMax = data.trainConfigurationData[i].enginePitchMax;
            // The train and its mirror are reinitialised only after every parameter is copied.
            maintrainpool[i].InitToAnotherTrain(false);
            maintrainpool[i].freetrainMirror.InitToAnotherTrain();
            AudioManager.AM.SetAddedMaintrainSounds(maintrainpool[i]);
        }
    }

    private GameObject GetMaintrainGameobjectFromPoolByName(string mtname)
    {
        for (int i = 0; i < maintrainpool.Count; i++)
        {
            // Component.name is the GameObject name, so this matches "Maintrain_pool_" names; the
            // first match wins and null means none.
            if (maintrainpool[i].name == mtname)
            {
                return maintrainpool[i].gameObject;
            }
        }
        return null;
    }

    int GetMaintrainFromPool()
    {
        int pls = maintrainpool.Count;
        for (int i = 0; i < pls; i++)
        {
            // An entry counts as idle only when its train is disabled and its mirror is not
            // enabled.
            if (maintrainpool[i].train_disabled && !maintrainpool[i].freetrainMirror.enabled)
            {
                return i;
            }
        }
        // With no idle entry, the new entry's index equals the old count, which is returned.
        AddMaintrainToPool(pls);
        return pls;
    }

    private void AddMaintrainToPool(int index)
    {
        GameObject go = new GameObject();
        go.name = "Maintrain_pool_" + index.ToString();
        go.transform.parent = mtpoolparent.transform;
        // Index must equal both lists' counts so ftmaintrainpool[index] is the component just
        // added; index 3 gives train_id 16003.
        ftmaintrainpool.Add(go.AddComponent<FreeTrain>());
        ftmaintrainpool[index].train_id = 16000 + index;
        maintrainpool.Add(go.AddComponent<MainTrain>());
    }
}
