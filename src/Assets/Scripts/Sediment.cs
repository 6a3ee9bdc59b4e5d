using UnityEngine;

/// <summary>
/// Класс в котором реализован расчет положения сущности осадков.
/// </summary>
public class Sediment : MonoBehaviour
{
    // Трансформы отображения осадков.
    private Transform[,] rainTransform = new Transform[3, 3]; 
    // Цвет направления осадков.
    private Color direction = new Color(0, 0, 0, 0);
    // Для вычисления вектора направления нужно знать его половину.
    private Vector3 half = new Vector3(0.5f, 0.5f, 0.5f);
    // Единичное смещение частиц.
    private float unitParticles = 45f; 
    // Ожидание.
    private WaitForSeconds waitPeriod = new WaitForSeconds(1);

    public bool isWinter; // Будет отображаться снег?
    public float opacityMult; // Множитель непрозрачности частиц.
    private Transform cameraTransform; // Параметры вращения камеры. Используется для определения области отображения осадков.
    private CameraControl cc; // Упр камерой.
    // Смещение центра частиц X.
    private float xParticlesCur; 
    // Смещение центра частиц Y.
    private float yParticlesCur; 
    // Смещение центра частиц Z.
    private float zParticlesCur; 
    private Material rainMaterial; // Материал отображения осадков.
    // Направление.
    private int _Direction;
    // Непрозрачность.
    private int _Opacity;
    // Последняя позиция камеры.
    private Vector3 cameraLastPos;
    // Текущее положение взгляда камеры.
    private Vector3 lookPos;
    // Последнее положение взгляда камеры.
    private Vector3 lookPosLast;
    // Позиция отображения осадков.
    private Vector3 rainPos;
    // Вектор с направленностью частиц осадков.
    private Vector3 directionVector;
    // Смещение по Х.
    private float shiftX;
    // Смещение по Z.
    private float shiftZ;
    // Скорость падения частиц.
    private float fallSpeed;
    private float fullOpacity;
    private float maximalSubstactOpacity;
    // Множитель скорости непрозрачности.
    private float opacitySpeedMult;
    // Включить осадки?
    public bool sedimentEnabled = false;
    // Старт завершен?
    private bool started = false;

    private int cameracurLast;

    public void InitSediment()
    {
    }

    // ---------------------------------------
    void Start()
    {
        cameraTransform = GameObject.Find("Main Camera").transform;
        cc = cameraTransform.gameObject.GetComponent<CameraControl>();

        cameracurLast = controls.CTRL.cameracur;
        cameraLastPos = cameraTransform.position;
        lookPos = cc.curpos;
        lookPosLast = cc.curpos;

        GameObject rainPrefab;
        // Загружаем префаб отображения осадков.
        if (isWinter) { rainPrefab = Resources.Load("snow") as GameObject; }
        else { rainPrefab = Resources.Load("rain") as GameObject; }
        // This is the shared material, so one SetFloat or SetColor call updates all nine tiles at
        // once.
        rainMaterial = rainPrefab.GetComponentInChildren<Renderer>().sharedMaterial;

        _Opacity = Shader.PropertyToID("_Opacity");
        _Direction = Shader.PropertyToID("_Direction");

        for (int x=0; x<3; x++)
        {
            for (int z=0; z<3; z++)
            {
                rainTransform[x, z] = Instantiate(rainPrefab).transform;
            }
        }

        if (isWinter == true)
        {
            rainMaterial.EnableKeyword("_POSITION_SHIFT_ENABLED");
            fallSpeed = 2f;
            fullOpacity = 0.3f;
            maximalSubstactOpacity = fullOpacity * 0.75f;
            opacitySpeedMult = 0.8f;
        }
        else
        {
            rainMaterial.DisableKeyword("_POSITION_SHIFT_ENABLED");
            fallSpeed = 8f;
            fullOpacity = 0.31f;
            maximalSubstactOpacity = fullOpacity * 0.75f;
            opacitySpeedMult = 1f;
        }
        // Start enables the effect and creates the tiles active; call disableSediment afterwards
        // to hide them.
        sedimentEnabled = true;
        started = true;
    }

    public void enableSediment()
    {
        // Before Start the tiles do not exist, so this call is ignored.
        if (!started) { return; }
        for (int x = 0; x < 3; x++)
        {
            for (int z = 0; z < 3; z++)
            {
                rainTransform[x, z].gameObject.SetActive(true);
            }
        }
        sedimentEnabled = true;
    }

    public void disableSediment()
    {
        if (!started) { return; }
        for (int x = 0; x < 3; x++)
        {
            for (int z = 0; z < 3; z++)
            {
                rainTransform[x, z].gameObject.SetActive(false);
            }
        }
        sedimentEnabled = false;
    }

    /// <summary>
    /// Lets opacity drop to 5% of full for one second, then returns to the 25% floor. If runs
    /// overlap, the first one to finish restores the cap.
    /// </summary>
    public System.Collections.IEnumerator SetMaximumSubstractOpacityDuringFastMove()
    {
        maximalSubstactOpacity = fullOpacity * 0.95f;
        yield return waitPeriod;
        maximalSubstactOpacity = fullOpacity * 0.75f;
    }

    // Расчет положения отображения и интенсивности осадков
    void FixedUpdate()
    {
        // Корректируем положение при смене камеры.
        if (cameracurLast != controls.CTRL.cameracur)
        {
            // After a camera switch, the jump between cameras must not count as movement, or the
            // effect would flash transparent.
            cameraLastPos = cameraTransform.position;
            lookPosLast = lookPos;
        }

        // Рассчитываем смещение в зависимости от положения
        shiftX = (cameraTransform.position.x > 0) ? 0.5f : 1.5f;
        shiftZ = (cameraTransform.position.z > 0) ? 0.5f : 1.5f;

        // The int cast truncates toward zero, so negative coordinates need the larger shift.
        // Example: x=100 gives 2-0.5=1.5 and tiles at 67.5, 112.5, 157.5. x=-100 gives -2-1.5=-3.5
        // and tiles at -157.5, -112.5, -67.5. Either way the 3x3 grid surrounds the camera.
        xParticlesCur = (int)(cameraTransform.position.x / unitParticles) - shiftX;
        yParticlesCur = (int)(cameraTransform.position.y / unitParticles);
        zParticlesCur = (int)(cameraTransform.position.z / unitParticles) - shiftZ;

        // Перебираем элементы отображения.
        for (int x = 0; x < 3; x++)
        {
            for (int z = 0; z < 3; z++)
            {
                rainPos.x = (xParticlesCur + x) * unitParticles;
                // Tiles slide down by 0 to 45 units and then jump back, so the fall repeats
                // seamlessly. Example: fallSpeed 8 and time 10 give 80 % 45 = 35.
                rainPos.y = yParticlesCur * unitParticles - (Time.time * fallSpeed % unitParticles);
                rainPos.z = (zParticlesCur + z) * unitParticles;

                rainTransform[x, z].position = rainPos;
            }
        }

        lookPos = cc.curpos;

        // Расчитываем изменение непрозрачности эффекта осадков.
        directionVector = (cameraLastPos - cameraTransform.position) * 0.1f;

        // Сглаживание действий по вертикали.
        directionVector.y *= 0.2f;

        float worldTravel = (Vector3.Magnitude(directionVector)) * opacitySpeedMult;
        // The cap keeps at least 25% of full opacity. For rain: 0.31 - 0.2325 = 0.0775, before
        // opacityMult.
        if (worldTravel > maximalSubstactOpacity)
        {
            worldTravel = maximalSubstactOpacity;
        }

        // Устанавливяем непрозрачность для осадков.
        rainMaterial.SetFloat(_Opacity, (fullOpacity - worldTravel) * opacityMult);

        // Устанавливаем направление осадков.
        directionVector += half;
        direction.r = directionVector.x;
        direction.g = directionVector.y;
        direction.b = directionVector.z;

        // Устанавливаем цвет отображения осадков.
        rainMaterial.SetColor(_Direction, direction);

        cameraLastPos = cameraTransform.position;
        lookPosLast = lookPos;
        cameracurLast = controls.CTRL.cameracur;
    }
}
