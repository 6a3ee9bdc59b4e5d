using UnityEngine;

/// <summary>
/// This component has no runtime behaviour because all three Unity callbacks are empty.
/// </summary>
public class BlockerForStationEntrance : MonoBehaviour
{


    int[] pointsToBlock;//(путь между переключателем и станцией)
    int[] entrancesPoints;
    int[] stationPoints;

    // Start is called before the first frame update
    void Awake()
    {
                
    }
    void Start()
    {       
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
