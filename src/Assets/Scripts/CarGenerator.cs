/*
 * Spawns the traffic cars at the start of a session: from a save when the freeplay link names a
 * file, or otherwise at random road points. Random placement first picks one road point index per
 * car and then instantiates each CarToGen entry's prefab in array order. RoadPaths.RP supplies the
 * candidate points and the blacklist.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarGenerator : MonoBehaviour
{
    [System.Serializable]
    public class CarToGen
    {
        public GameObject obj;
        public int quantity;
    }

    /// <summary>
    /// The total car count is the sum of all entries' quantity values.
    /// </summary>
    public CarToGen[] cars;

    int quantity;

    public void Generate()
    {
        // A successful load replaces random generation entirely.
        if (LoadCarsFromSave())
        {
            return;
        }
        
        UnityEngine.Random.InitState(System.Environment.TickCount);       

        quantity = 0;
        for (int i = 0; i < cars.Length; i++)
        {
            quantity += cars[i].quantity;
        }

        int[] positions = new int[quantity];

        for (int q = 0; q < quantity; q++)
        {
            bool need_to_generate = true;
            int attempts = 0;

            while (need_to_generate)
            {
                positions[q] = Random.Range(0, RoadPaths.RP.points.Length);
                // Redraws until the point is not blacklisted.
                while (RoadPaths.RP.respawnblacklistpoint[positions[q]] == true)
                {
                    positions[q] = Random.Range(0, RoadPaths.RP.points.Length);
                }

                if (!check_if_near_already_generated(q, positions))
                {
                    need_to_generate = false;
                }

                attempts++;
                // After 101 tries the last drawn position is kept even if it lies near another
                // car.
                if (attempts > 100)
                {
                    break;
                }
            }
        }

        int n = 0;
        int q2 = 0;
        for (int q = 0; q < quantity; q++)
        {
            // Skips entries whose quantity is 0 or less, but never moves past the last entry. For
            // example, with quantities [2,0,3], cars 0–1 use entry 0 and cars 2–4 use entry 2.
            while (n < cars.Length - 1 && cars[n].quantity <= 0)
            {
                n++;
            }

            Car car1 = Instantiate(cars[n].obj, new Vector3(0, 0, 0), Quaternion.identity).GetComponent<Car>();

            car1.start_cur = positions[q];
            car1.name = car1.name + "_" + q;

            car1.car_id = q;             
            car1.seed = System.DateTime.Now.Millisecond + q;
            q2++;
            // q2 counts the cars made from the current entry; reaching its quantity moves on to
            // the next entry.
            if (q2 >= cars[n].quantity)
            {
                n++;
                q2 = 0;
            }
        }
    }

    private bool LoadCarsFromSave()
    {
        // Returns true whenever a load file is named, even if the saved car dictionary is empty,
        // in which case no cars are spawned.
        if (GameObject.Find("Freeplay_link") && GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "")
        {
            // load cars from save                       
            foreach (KeyValuePair<string, CarData> pair in DataPersistenceManager.DPM.GetData().Cars)
            {
                // Prefabs are resolved by the saved sourceName under the Resources "prefab/"
                // folder, and the dictionary key becomes the object name.
                Car car1 = Instantiate((GameObject)Resources.Load("prefab/" + pair.Value.sourceName), new Vector3(0, 0, 0), Quaternion.identity).GetComponent<Car>();
                                
                car1.start_cur = pair.Value.start_cur;
                car1.car_id = pair.Value.car_id;
                car1.seed = pair.Value.seed;
                car1.sourceName = pair.Value.sourceName;
                car1.name = pair.Key;
            }
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Compares only with positions already chosen (indices below index). The squared distance
    /// under 300 means closer than about 17.3 units.
    /// </summary>
    bool check_if_near_already_generated(int index, int[] points)
    {

        bool nearby = false;

        for (int q = 0; q < index; q++)
        {
            if (Vector3.SqrMagnitude(RoadPaths.RP.points[points[index]] - RoadPaths.RP.points[points[q]]) < 300)
            {
                nearby = true;
                break;
            }
        }

        return nearby;
    }

}
