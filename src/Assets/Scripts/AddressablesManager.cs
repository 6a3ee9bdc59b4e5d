using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

//loads through Addressables the catalogue of trains and colours sold for money (PaidTrains) and the keys of their textures;
//addressablesLoaded stays false while the catalogue is not loaded, and FreePlay_Menu and controls then keep the free trains only
public class AddressablesManager : MonoBehaviour
{
    public static AddressablesManager AM;

    public bool addressablesLoaded = false;
    public PaidTrains trains;

    public string paidTrainsKey = "PaidTrains";

    HashSet<string> textureKeys = new HashSet<string>();

    private void Awake()
    {
        // a second instance removes only this component and leaves its GameObject; AM keeps
        // pointing at the first one
        if (AM != null && AM != this)
        {
            Destroy(this);
            return;
        }
        AM = this;
    }

    public void LoadAddressables()
    {
        StartCoroutine(LoadAddressablesCoroutine());
    }

    IEnumerator LoadAddressablesCoroutine()
    {
        AsyncOperationHandle<IResourceLocator> initHandle = Addressables.InitializeAsync(false);
        // a handle that has already finished is read in the same frame, with no yield
        if (!initHandle.IsDone) { yield return initHandle; }
        // if initialisation fails, textureKeys stays empty and addressablesLoaded stays false, so
        // IsTextureInList returns false for every key
        if (initHandle.Status != AsyncOperationStatus.Succeeded) { Addressables.Release(initHandle); yield break; }

        foreach (object key in initHandle.Result.Keys)
        {
            // only string keys are kept, because IsTextureInList looks keys up by name
            if (key is string) { textureKeys.Add((string)key); }
        }
        Addressables.Release(initHandle);

        AsyncOperationHandle<TextAsset> catalogueHandle = Addressables.LoadAssetAsync<TextAsset>(paidTrainsKey);
        if (!catalogueHandle.IsDone) { yield return catalogueHandle; }
        // if the load fails, addressablesLoaded stays false and trains keeps whatever it held
        // before
        if (catalogueHandle.Status != AsyncOperationStatus.Succeeded) { yield break; }

        trains = JsonUtility.FromJson<PaidTrains>(catalogueHandle.Result.text);
        // the flag is set only after trains is filled, so code that checks the flag first always
        // finds the catalogue
        addressablesLoaded = true;
    }

    public bool IsTextureInList(string key)
    {
        return textureKeys.Contains(key);
    }
}
