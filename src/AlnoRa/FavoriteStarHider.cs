using UnityEngine;

namespace AlnoRa;

public class FavoriteStarHider : MonoBehaviour
{
	private void Update()
	{
		if (InventoryGui.instance == null)
			return;

		// Hidden outside the crafting tab and whenever favouriting is switched off.
		if (!InventoryGui.instance.InCraftTab() || AlnoRaPlugin.FavoritingSystem.IsOff())
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
	}
}
