/*
 * Keeps one snowdrift mesh's cleaning state: vertices above a height threshold form the cleanable
 * set, their world positions are cached, and a snowplow trigger touching them writes a per-vertex
 * red value into the mesh colors. Init must run once before anything else, since it sizes every
 * array, and ReInit and SetPos refresh the cached world positions after the drift moves. Once
 * fewer than 9 cleanable vertices remain, the drift counts as cleared, marked by a Y scale of
 * 0.999 instead of 1, which IsClear and SetToSelected read back.
 */
using UnityEngine;

public class Snowdrift : MonoBehaviour {
  /// <summary>
  /// Vertices whose local Y is above this are the only ones that can be cleaned; lower vertices
  /// stay white.
  /// </summary>
  private static float yThres = 0.15f;
  /// <summary>
  /// The 0.999 Y scale doubles as the cleared flag: IsClear, SetToSelected and the trigger code
  /// test localScale.y &gt; 0.999.
  /// </summary>
  private static Vector3 cleanedScale = new Vector3(1.0f, 0.999f, 1.0f);
  private static Color color = new Color(0, 0.8f, 1, 1);
  private static Color color_selected = new Color(1, 0.4f, 0, 1);

  private float lastOpacity = 1.0f;

  private bool[] vertexCleaned;
  private int[] vertexToClean;
  private Vector3[] pos;

  private Color[] colors;
  private Color[] colorsToSet;
  private MeshFilter mf;

  private int vertexNotCleanedCount;
  private BoxCollider boxCollider;

  private MaterialPropertyBlock propBlock;
  private MaterialPropertyBlock propBlockMain;
  private Renderer rend;
  private Renderer rendMain;

  /// <summary>
  /// Resets to uncleaned: all vertex colors white, every flag false, scale back to one, and the
  /// marker child shown in the unselected color. Recomputes the cached world positions from the
  /// current transform, so call it after the drift has been placed.
  /// </summary>
  public void ReInit() {
    for (int i = 0; i < mf.mesh.vertexCount; i++) {
      colors[i] = Color.white;
    }
    mf.mesh.SetColors(colors);

    Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

    // vertexCleaned, vertexToClean and pos are parallel arrays indexed by cleanable-vertex slot,
    // not by mesh vertex index.
    for (int i = 0; i < vertexCleaned.Length; i++) {
      vertexCleaned[i] = false;
      pos[i] = localToWorldMatrix.MultiplyPoint3x4(mf.mesh.vertices[vertexToClean[i]]);
    }

    vertexNotCleanedCount = 100;
    boxCollider.enabled = true;
    transform.localScale = Vector3.one;
    rend.gameObject.SetActive(true);
    propBlock.SetColor("_Color", color);
    rend.SetPropertyBlock(propBlock);
  }

  public void Init() {
    boxCollider = GetComponent<BoxCollider>();
    mf = GetComponent<MeshFilter>();

    rendMain = GetComponent<Renderer>();
    propBlockMain = new MaterialPropertyBlock();
    rendMain.GetPropertyBlock(propBlockMain);
    propBlockMain.SetFloat("_OpacityMult", 1.0f);
    rendMain.SetPropertyBlock(propBlockMain);
    lastOpacity = 1.0f;

    // The marker renderer is the first one found on the first child or below it; its color
    // switches between selected and unselected.
    rend = transform.GetChild(0).GetComponentInChildren<Renderer>();
    propBlock = new MaterialPropertyBlock();
    rend.GetPropertyBlock(propBlock);
    propBlock.SetColor("_Color", color);
    rend.SetPropertyBlock(propBlock);

    // Two passes: the first counts cleanable vertices so the parallel arrays can be sized exactly,
    // and the second fills them.
    int count = 0;

    for (int i = 0; i < mf.mesh.vertexCount; i++) {
      if (mf.mesh.vertices[i].y > yThres) {
        count++;
      }
    }

    vertexCleaned = new bool[count];
    vertexToClean = new int[count];

    pos = new Vector3[count];
    colors = new Color[mf.mesh.vertexCount];
    colorsToSet = new Color[count];

    int j = 0;

    for (int i = 0; i < mf.mesh.vertexCount; i++) {
      colors[i] = Color.white;

      if (mf.mesh.vertices[i].y > yThres) {
        vertexCleaned[j] = false;
        vertexToClean[j] = i;

        // The red value shown once cleaned falls with height: 1 - (y - 0.15) / 1.5 plus up to 0.03
        // of noise, so y = 0.9 gives 0.5 to 0.53.
        colorsToSet[j] = new Color(1.0f - (mf.mesh.vertices[i].y - yThres) * 1.0f / (2.0f - 0.5f) + Random.value * 0.03f, 0, 0);
        j++;
      }
    }

    mf.mesh.SetColors(colors);
    vertexNotCleanedCount = 100;
  }

  /// <summary>
  /// On every physics step that a snowplow collider overlaps the drift, recounts the uncleaned
  /// vertices and marks those inside the plow's local unit cube. Each local coordinate must lie
  /// strictly between -0.5 and 0.5, so the plow transform's scale sets the size of the box.
  /// </summary>
  private void OnTriggerStay(Collider other) {
    if (other.CompareTag("snowplow")) {
      bool flag = false;
      vertexNotCleanedCount = 0;
      for (int i = 0; i < vertexCleaned.Length; i++) {
        if (vertexCleaned[i] == false) {
          vertexNotCleanedCount++;
          // pos holds world positions, so the plow's inverse transform brings them into its local
          // space.
          Vector3 posLocal = other.transform.InverseTransformPoint(pos[i]);
          float rad = 0.5f;
          if (posLocal.x < rad && posLocal.x > -rad &&
              posLocal.y < rad && posLocal.y > -rad &&
              posLocal.z < rad && posLocal.z > -rad) {
            vertexCleaned[i] = true;
            colors[vertexToClean[i]].r = colorsToSet[i].r;
            flag = true;
          }
        }
      }

      // Uploads colors to the mesh only when at least one vertex changed this step.
      if (flag) {
        mf.mesh.SetColors(colors);
      }

      // The count includes vertices cleaned during this same step, since it was taken before they
      // were marked. The scale check makes the cleared transition and the CTRL call happen once;
      // the collider is switched off 3 seconds later once fewer than 5 remain.
      if (vertexNotCleanedCount < 9) {
        if (transform.localScale.y > 0.999f) {
          transform.localScale = cleanedScale;
          rend.gameObject.SetActive(false);
          controls.CTRL.Check_Snow_Pereodicaly_For_Clean_Run();
        }

        if (vertexNotCleanedCount < 5) {
          Invoke("DisableCollider", 3.0f);
        }
      }
    }
  }

  public void SetPos() {
    Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

    for (int i = 0; i < vertexCleaned.Length; i++) {
      pos[i] = localToWorldMatrix.MultiplyPoint3x4(mf.mesh.vertices[vertexToClean[i]]);
    }
  }

  public void CleanAllVertex() {
    for (int i = 0; i < vertexCleaned.Length; i++) {
      vertexCleaned[i] = true;
      colors[vertexToClean[i]].r = colorsToSet[i].r;
    }

    transform.localScale = cleanedScale;
    rend.gameObject.SetActive(false);
    DisableCollider();

    vertexNotCleanedCount = 0;

    mf.mesh.SetColors(colors);
  }

  /// <summary>
  /// Restores a saved flag array: the drift keeps the passed array itself, applies the cleaned
  /// colors and repeats the thresholds of OnTriggerStay without the delay or the CTRL call. The
  /// array needs one entry per cleanable vertex.
  /// </summary>
  public void CleanSomeVertex(bool[] vertexCleanedToSet) {
    vertexCleaned = vertexCleanedToSet;
    vertexNotCleanedCount = 0;

    for (int i = 0; i < vertexCleaned.Length; i++) {
      if (vertexCleaned[i] == true) {
        colors[vertexToClean[i]].r = colorsToSet[i].r;
      } else {
        vertexNotCleanedCount++;
      }
    }
    
    if (vertexNotCleanedCount < 9) {
      if (transform.localScale.y > 0.999f) {
        transform.localScale = cleanedScale;
        rend.gameObject.SetActive(false);
      }

      if (vertexNotCleanedCount < 5) {
        DisableCollider();
      }
    }

    mf.mesh.SetColors(colors);
  }

  /// <summary>
  /// Returns -1 when every vertex is cleaned, 1 when none is, and 0 otherwise. With no cleanable
  /// vertices both tests pass and the later one wins, giving 1.
  /// </summary>
  public int IsSnowDriftFullyClearOrFullyNotClear() {
    int flag = 0;
    int clearedCount = 0;

    for (int i = 0; i < vertexCleaned.Length; i++) {
      if (vertexCleaned[i] == true) {
        clearedCount++;
      }
    }

    if (clearedCount == vertexCleaned.Length) {
      flag = -1;
    }

    if (clearedCount == 0) {
      flag = 1;
    }

    return flag;
  }

  /// <summary>
  /// Returns the live array, so any change made through it affects this drift.
  /// </summary>
  public bool[] GetCleanedVertex() {
    return vertexCleaned;
  }

  public void SetOpacity(float opacity) {
    propBlockMain.SetFloat("_OpacityMult", opacity);
    rendMain.SetPropertyBlock(propBlockMain);
    lastOpacity = opacity;
  }

  public float GetOpacity() {
    return lastOpacity;
  }

  /// <summary>
  /// Multiplies into the stored opacity, so repeated calls compound: two calls with 0.8 turn 1.0
  /// into 0.64.
  /// </summary>
  public void SetOpacityMult(float opacityMult) {
    lastOpacity *= opacityMult;
    propBlockMain.SetFloat("_OpacityMult", lastOpacity);
    rendMain.SetPropertyBlock(propBlockMain);
  }

  /// <summary>
  /// A cleared drift keeps its marker color unchanged.
  /// </summary>
  public void SetToSelected() {
    if (transform.localScale.y > 0.999f) {
      propBlock.SetColor("_Color", color_selected);
      rend.SetPropertyBlock(propBlock);
    }
  }

  public void SetToUnselected() {
    propBlock.SetColor("_Color", color);
    rend.SetPropertyBlock(propBlock);
  }

  public bool IsClear() {
    if (!gameObject.activeSelf) {
      return true;
    }

    return !(transform.localScale.y > 0.999f);
  }

  private void DisableCollider() {
    boxCollider.enabled = false;
  }

  private bool PointInOABB(Vector3 point, Transform box) {
    point = box.InverseTransformPoint(point) - box.transform.position;

    float halfX = (box.localScale.x * 0.5f);
    float halfY = (box.localScale.y * 0.5f);
    float halfZ = (box.localScale.z * 0.5f);

    if (point.x < halfX && point.x > -halfX &&
        point.y < halfY && point.y > -halfY &&
        point.z < halfZ && point.z > -halfZ) {
      return true;
    }

    return false;
  }
}
