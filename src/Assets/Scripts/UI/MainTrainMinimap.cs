/*
 * Each frame, places this object 40 units above the first wagon of either the main train or a
 * chosen dummy train, copying that wagon's rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainTrainMinimap : MonoBehaviour
{
    public bool showMainTrain = true;
    private ObjectsGenerator objgen;
    private Vector3 tempPos;

    private void Start()
    {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        // Positions the object right away instead of waiting for the first frame, so objgen must
        // already be assigned.
        Update();
    }

    private void Update()
    {
        if(showMainTrain)
        {
            tempPos = objgen.maintrain.wagon[0].position;
            tempPos.y += 40f;
            transform.position = tempPos;
            transform.rotation = objgen.maintrain.wagon[0].rotation;
        }
        else
        {
            // If neither train is shown, the object keeps its last position.
            if (controls.CTRL.showDummyTrainOnMap)
            {
                tempPos = controls.CTRL.DummyTrainToShowOnMap.wagon[0].transform.position;
                tempPos.y += 40f;
                transform.position = tempPos;
                transform.rotation = controls.CTRL.DummyTrainToShowOnMap.wagon[0].transform.rotation;
            }
        }
    }
}
