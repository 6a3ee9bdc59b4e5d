/*
 * For each touch that begins this frame, casts a ray from the main camera and logs the name of the
 * object hit.
 */
using UnityEngine;

public class touch: MonoBehaviour {

    void Update() {
        int touch_count=Input.touchCount;
        if (touch_count>0){
          for (int i=0;i<touch_count;i++){
            Touch touch=Input.GetTouch(i);
            if (touch.phase==TouchPhase.Began) {
              RaycastHit hit;
              if (Physics.Raycast(Camera.main.ScreenPointToRay(touch.position),out hit)) {
                  print("User tapped on game object " + hit.collider.gameObject.name);
              }
            }
          }
        }
    }
}
