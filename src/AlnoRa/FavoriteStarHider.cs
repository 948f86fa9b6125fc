using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa;

public class FavoriteStarHider : MonoBehaviour
{
	private void Update()
	{
		if (InventoryGui.instance == null)
			return;

		// Hidden outside the crafting tab and whenever favouriting is switched off. Only the
		// graphics are switched off, so this Update keeps running and can show the star again.
		if (!InventoryGui.instance.InCraftTab() || AlnoRaPlugin.FavoritingSystem.IsOff())
		{
			SetShown(false);
			return;
		}

		SetShown(true);
	}

	private void SetShown(bool shown)
	{
		foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
			graphic.enabled = shown;
	}
}
