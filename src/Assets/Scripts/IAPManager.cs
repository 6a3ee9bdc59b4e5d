/*
 * Keeps a single instance in the static IAPM field and answers purchase checks from the
 * server-supplied purchasesServer string and purchasesCountServer count. Messages appear only in
 * the main menu scene, through the free-play menu's single-button dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Linq;
using System;

public class IAPManager : MonoBehaviour
{
	public static IAPManager IAPM;
	private bool started;
	private bool purchsesLoaded = false;
	public bool purchsesAvailable = false;
	private bool isRuStoreInstalled;
	public int purchasesCountServer = 0;
	private WaitForSecondsRealtime secDelay = new WaitForSecondsRealtime(1f);
	public bool allAreFree = false;
	private DateTime lastPurchasesLoadTime = new DateTime(2000, 1, 1);
	public string purchasesServer = "";


	void Awake()
	{
		// A later instance destroys its own GameObject, so IAPM keeps the first one.
		if (IAPM != null)
		{
			Destroy(gameObject);
			return;
		}

		IAPM = this;
	}




	// Start is called before the first frame update
	void Start()
	{

	}
	private string GetAndroidDeviceCountry()
	{
		string language = "";


		return language;
	}

	IEnumerator LoadPurchasesDuringPause()
	{
		// Unscaled one-second wait, which still elapses when Time.timeScale is zero.
		yield return secDelay;
		LoadPurchases();
	}
	void LoadPurchases()
	{
		
	}
	public bool CheckIsInPurchases(string name)
	{
		// Contains is a substring test, so "gold" also matches "gold_pack".
		if (purchasesCountServer > 0)
		{
			if (purchasesServer.Contains(name))
			{
				return true;
			}
		}
		return false;
	}

	void SaveToPrefsPurchases()
	{

	}

	public bool PurchasesAvailable()
	{
		return false;
	}

	public string GetPurchasesForServer(out int purchasesCount)
	{
		string str = "";
		purchasesCount = 0;

		return str;
	}

	public void GetProducts(string[] productsId)
	{
	}

	public void BuyProduct(string name)
	{

	}

	void dialog_window(string title, string text)
	{
		// Cancellations show nothing, and nothing shows unless isRuStoreInstalled is true.
		if (title == "ProductPurchaseCancelled")
			return;


		if (!isRuStoreInstalled)
			return;

		

		if (SceneManager.GetActiveScene().name == "main_menu")
		{
			// The dialog opens only after the free-play panel has started; pressing okay calls its
			// dialog_okay_pressed.
			if (GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().started)
			{
				GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().dialog_window_Single_Button(title + " " + text, LocalDictionary.dictionary["okay"], GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().dialog_okay_pressed);
			}
		}
	}
}
