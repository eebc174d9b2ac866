/*
 * Shows one player stat as text: Start writes the current value and subscribes to that stat's
 * change event, and the handlers rewrite the text when it fires. HP, stamina, hunger and thirst
 * read as current over maximum, defense as a single number, and attack as the main-hand weapon's
 * damage range. Start expects the game and menu managers and the player entity to exist already.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatViewer : MonoBehaviour {

	public Attribute		attribute;
	public Text				text;

	private void Start()
	{

		switch(attribute)
		{
			case Attribute.HP:
			// Resource stats are formatted as current / max, so 35 of 100 HP shows "35 / 100".
			text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentHp, GameManager.Instance.player.Entity.EntityInfo.MaxHp);
			GameManager.Instance.player.Entity.EntityInfo.HpChanged += OnChange;
			break;

			case Attribute.Stamina:
			text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentStamina, GameManager.Instance.player.Entity.EntityInfo.MaxStamina);
			GameManager.Instance.player.Entity.EntityInfo.StaminaChanged += OnChange;
			break;

			case Attribute.Hunger:
			text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentHunger, GameManager.Instance.player.Entity.EntityInfo.MaxHunger);
			GameManager.Instance.player.Entity.EntityInfo.HungerChanged += OnChange;
			break;

			case Attribute.Thirst:
			text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentThirst, GameManager.Instance.player.Entity.EntityInfo.MaxThirst);
			GameManager.Instance.player.Entity.EntityInfo.ThirstChanged += OnChange;
			break;

			case Attribute.Attack:
				// Attack has no entity event; it watches the main hand instead and shows "0 - 0"
				// when the hand is empty or holds a non-weapon.
				if (MenuManager.Instance.hands.MainHand && MenuManager.Instance.hands.MainHand.Item is Weapon)
				{
					text.text = string.Format("{0} - {1}", (MenuManager.Instance.hands.MainHand.Item as Weapon).minDamage, (MenuManager.Instance.hands.MainHand.Item as Weapon).maxDamage);
				}
				else text.text = "0 - 0";
				
				MenuManager.Instance.hands.MainHandChanged += OnChangeAttack;
			break;

			case Attribute.Defense:
			text.text = GameManager.Instance.player.Entity.EntityInfo.Defense.ToString();
			GameManager.Instance.player.Entity.EntityInfo.DefenseChanged += OnChange;
			break;
		}
	}

	private void OnChange(object sender, AttributeEventArgs args)
	{
		switch(attribute)
		{
			case Attribute.HP:
			// The new current value comes from the event's Amount, while the maximum is reread
			// from the entity at that moment.
			text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxHp);
			break;

			case Attribute.Stamina:
			text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxStamina);
			break;

			case Attribute.Hunger:
			text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxHunger);
			break;

			case Attribute.Thirst:
			text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxThirst);
			break;

			case Attribute.Defense:
			text.text = args.Amount.ToString();
			break;
		}
	}

	private void OnChangeAttack(object sender, System.EventArgs args)
	{
		// Only the Attack viewer reacts here; no other attribute subscribes to this handler, and
		// OnChange has no Attack case.
		switch(attribute)
		{
			case Attribute.Attack:
				if (MenuManager.Instance.hands.MainHand && MenuManager.Instance.hands.MainHand.Item is Weapon)
				{
					text.text = string.Format("{0} - {1}", (MenuManager.Instance.hands.MainHand.Item as Weapon).minDamage, (MenuManager.Instance.hands.MainHand.Item as Weapon).maxDamage);
				}
				else text.text = "0 - 0";
			break;
		}
	}
}
