// The prefabs only the Region scene instantiates: UI slots and stacks, recipe rows, pop-ups, bars, bubbles, pickup
// logs, city choices, blood, and the place mark of the hands.
using UnityEngine;
using UnityEngine.UI;

public static partial class RegionScene
{
	static GameObject Blood()
	{
		return global::Build.Prefab("Blood", go =>
		{
			go.GetComponent<DelayDestroy>().destroyDelay = 1f;
		}, typeof(ParticleSystem), typeof(DelayDestroy));
	}

	// A world-space canvas of its own, as the popup is put at the scene root.
	static DamagePopup DamagePopup()
	{
		return global::Build.Prefab("DamagePopup", go =>
		{
			global::Build.Text("Damage", go.transform, "");
		}, typeof(RectTransform), typeof(Canvas), typeof(Animator), typeof(DamagePopup)).GetComponent<DamagePopup>();
	}

	// The HP bar over a creature: a back sprite and the bar that BarMask scales.
	static GameObject FloatBar()
	{
		return global::Build.Prefab("FloatBar", go =>
		{
			global::Build.Sprite("Back", go.transform).sprite = Assets.Blank;
			GameObject bar = global::Build.Object("Bar", go.transform, typeof(SpriteRenderer), typeof(BarMask));
			bar.GetComponent<SpriteRenderer>().sprite = Assets.Blank;
			bar.GetComponent<BarMask>().attribute = Attribute.HP;
		}, typeof(FloatBar));
	}

	static GameObject SpeechBubble()
	{
		return global::Build.Prefab("SpeechBubble", go =>
		{
			global::Build.Text("Speech", go.transform, "");
		}, typeof(RectTransform), typeof(Animator), typeof(SpeechBubble));
	}

	// An inventory or chest slot.
	static GameObject SlotPrefab()
	{
		return global::Build.Prefab("Slot", go =>
		{
			go.GetComponent<Image>().sprite = Assets.Blank;
		}, typeof(RectTransform), typeof(Image), typeof(ItemSlot));
	}

	// A stack of items in a slot: its icon, its quantity, and the caller of the item description.
	static GameObject ItemPrefab()
	{
		return global::Build.Prefab("ItemStack", go =>
		{
			ItemStack stack = go.GetComponent<ItemStack>();
			stack.icon = go.GetComponent<Image>();
			stack.icon.sprite = Assets.Blank;
			stack.stackNumber = global::Build.Text("Quantity", go.transform, "");
			stack.caller = go.GetComponent<ItemDescriptionCaller>();
		}, typeof(RectTransform), typeof(Image), typeof(ItemDescriptionCaller), typeof(ItemStack));
	}

	static GameObject IngredientPrefab()
	{
		return global::Build.Prefab("CraftIngredient", go =>
		{
			CraftIngredient ingredient = go.GetComponent<CraftIngredient>();
			ingredient.icon = go.GetComponent<Image>();
			ingredient.icon.sprite = Assets.Blank;
			ingredient.quantity = global::Build.Text("IngredientQuantity", go.transform, "");
			ingredient.haveQuantity = Color.white;
			ingredient.dontHaveQuantity = Color.red;
			ingredient.caller = go.GetComponent<ItemDescriptionCaller>();
		}, typeof(RectTransform), typeof(Image), typeof(ItemDescriptionCaller), typeof(CraftIngredient));
	}

	// A recipe row: the item, how many a craft makes, its ingredients, the quantity to make and the craft button.
	static GameObject RecipePrefab()
	{
		return global::Build.Prefab("Recipe", go =>
		{
			Recipe recipe = go.GetComponent<Recipe>();
			recipe.icon = global::Build.Image("RecipeIcon", go.transform);
			recipe.itemName = global::Build.Text("RecipeName", go.transform, "");
			recipe.craftQuantity = global::Build.Text("RecipeQuantity", go.transform, "");
			recipe.ingredientsPanel = global::Build.Object("Ingredients", go.transform).transform;
			recipe.quantityInput = global::Build.InputField("RecipeQuantityInput", go.transform);
			recipe.quantityInput.text = "1";
			recipe.craftButton = global::Build.Button("CraftButton", go.transform, recipe.Craft);
		}, typeof(RectTransform), typeof(Recipe));
	}

	// A pickup log line: the item's icon and "+quantity name".
	static GameObject LogPrefab()
	{
		return global::Build.Prefab("PickupLogLine", go =>
		{
			global::Build.Image("LogIcon", go.transform);
			global::Build.Text("LogText", go.transform, "");
		}, typeof(RectTransform));
	}

	static GameObject CityChoicePrefab()
	{
		return global::Build.Prefab("CityChoice", go =>
		{
			CityChoice choice = go.GetComponent<CityChoice>();
			choice.cityName = global::Build.Text("CityChoiceName", go.transform, "");
			choice.population = global::Build.Text("CityChoicePopulation", go.transform, "");
			choice.button = global::Build.Button("CityChoiceButton", go.transform, choice.Select);
		}, typeof(RectTransform), typeof(CityChoice));
	}
}
