/// <summary>
/// Lets an object write its state into GameData on save and read it back on load; both calls take
/// the data by reference.
/// </summary>
public interface IDataPersistence
{
    void LoadData(ref GameData data);

    void SaveData(ref GameData data);
}
