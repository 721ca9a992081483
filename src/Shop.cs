using System;
using UnityEngine;

/// <summary>
/// The store panel, a tab each for the hero's costume pieces, its colours, potions and gems, each
/// holding SIS's shop items. Opening and closing it is reported through onShopActivated, which the
/// level manager of the scene uses to pause.
/// </summary>
public class Shop : Singleton<Shop> {

	public enum Tab {
		Character,
		Colors,
		Potions,
		Gems
	}

	/// <summary>
	/// The panel shown while the store is open.
	/// </summary>
	public GameObject panel;

	/// <summary>
	/// The contents of each tab, in the order of Tab.
	/// </summary>
	public GameObject[] tabContents;

	public event Action<bool> onShopActivated;

	void Start() {
		panel.SetActive(false);
		DrawLevelManager drawLevelManager = (DrawLevelManager)FindObjectOfType(typeof(DrawLevelManager));
		if (drawLevelManager != null) {
			drawLevelManager.ShopStarted();
		}
	}

	public void OpenTab(Tab tab) {
		for (int i = 0; i < tabContents.Length; i++) {
			tabContents[i].SetActive(i == (int)tab);
		}
		bool wasOpen = panel.activeSelf;
		panel.SetActive(true);
		if (!wasOpen && onShopActivated != null) {
			onShopActivated(true);
		}
	}

	public void OpenGemTab() {
		OpenTab(Tab.Gems);
	}

	/// <summary>
	/// Closes an open store, else opens it at the tab; forceOpen keeps it open.
	/// </summary>
	public void ToggleOpen(bool forceOpen, Tab tab) {
		if (panel.activeSelf && !forceOpen) {
			Close();
		}
		else {
			OpenTab(tab);
		}
	}

	public void Close() {
		if (!panel.activeSelf) {
			return;
		}
		panel.SetActive(false);
		if (onShopActivated != null) {
			onShopActivated(false);
		}
	}

	public void OnCloseClick() {
		Close();
	}

	public void OnCharacterTabClick() {
		OpenTab(Tab.Character);
	}

	public void OnColorsTabClick() {
		OpenTab(Tab.Colors);
	}

	public void OnPotionsTabClick() {
		OpenTab(Tab.Potions);
	}

	public void OnGemsTabClick() {
		OpenTab(Tab.Gems);
	}
}
