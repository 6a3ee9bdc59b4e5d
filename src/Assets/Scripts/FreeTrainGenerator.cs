using UnityEngine;

/// <summary>
/// Serializable so each entry of FreeTrainGenerator.freetrains can be edited in the inspector.
/// </summary>
[System.Serializable]
/// <summary>
/// Атрибуты поездов, статических и фоновых
/// Конструктор, для однотипного определения нужынх типов
/// </summary>
public class FreeTrainsToGenerate
{
    public string name;
    public GameObject gameobject;
    public int train_id;
    public int start_cur;
    public int start_increment;
    public float start_speed;
    // if version==0 then default version
    // version>0 - static version
    // version<0 - random version with 1...-version cases
    public int texture_version;
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="_name">имя</param>
    /// <param name="_gameobject">глобальный объект</param>
    /// <param name="_train_id">Id номер</param>
    /// <param name="_start_cur">Стартовая точка</param>
    /// <param name="_start_increment">Стартовый инкремент</param>
    /// <param name="_start_speed">Стартовая скорость</param>
    /// <param name="_texture_version">версия текстуры</param>
    public FreeTrainsToGenerate(string _name, GameObject _gameobject, int _train_id, int _start_cur, int _start_increment, float _start_speed, int _texture_version)
    {
        name = _name;
        gameobject = _gameobject;
        train_id = _train_id;
        start_cur = _start_cur;
        start_increment = _start_increment;
        start_speed = _start_speed;
        texture_version = _texture_version;
    }
}

public class FreeTrainGenerator : MonoBehaviour
{
    public FreeTrainsToGenerate[] freetrains;

    /// <summary>
    /// Spawns one copy of each entry's prefab and copies its settings onto it. The prefab must
    /// carry a FreeTrain component, or GetComponent returns null and the first assignment throws.
    /// The copy's own Awake has already run by the time these fields are set, but its Start has
    /// not.
    /// </summary>
    private void Awake()
    {
        //Пробегаемся по всем необходимым поездам, чтобы определить кол-во и окружение
        for (int i = 0; i < freetrains.Length; i++)
        {
            //Создаем объект с экземляром класса
            FreeTrain instance = Instantiate(freetrains[i].gameobject).GetComponent<FreeTrain>();
            // Setting name on the component renames the spawned GameObject, replacing the
            // "(Clone)" name Instantiate gives it.
            instance.name = freetrains[i].name;
            instance.train_id = freetrains[i].train_id;
            instance.start_cur = freetrains[i].start_cur;
            instance.start_increment = freetrains[i].start_increment;
            instance.start_speed = freetrains[i].start_speed;
            instance.texture_version = freetrains[i].texture_version;
        }
    }
}
