using System.Collections.Generic;

//catalogue of trains and colours sold for money, loaded by AddressablesManager:
//each entry has the shape of a FreePlay_Menu.Train (basename, color, cost) and adds its colours to the trains named in apply_list
[System.Serializable]
public class PaidTrains
{
    public PaidTrain[] train;
}

/// <summary>
/// one catalogue entry; serializable so the loader fills apply_list together with the inherited
/// Train fields
/// </summary>
[System.Serializable]
public class PaidTrain : FreePlay_Menu.Train
{
    public List<string> apply_list;
}
