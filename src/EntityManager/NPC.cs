/*
 * Links a world character to its saved NPCData and its child SpineCharacter and Hands. Start waits
 * one frame, turns an '@' name into a localized string, fetches those children, and applies
 * appearance and gear when updateAtStart is set. Assigning NpcData after that applies the same
 * steps straight away. Speak keeps a single pooled speech bubble, and dialogue opens only while
 * the AI is not aggressive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	public class NPC : MonoBehaviour
	{
		public HumanAI ai;
		public string npcName;
		[Tooltip("Check this if the NPC should be saved with the world.")]
		public bool isPermanent;
		[Tooltip("Check this if the NPC when spawned should randomize their equipment.")]
		public bool randomEquipment;
		[Tooltip("Check this if the NPC when spawned should randomize their appearance.")]
		public bool randomAppearance;
		[Tooltip("Check this if the NPC when spawned should update the armor and appearance.")]
		public bool updateAtStart;

		SpeechBubble bubble;
		[SerializeField]
		NPCData npcData;
		public bool inDialogue;

		SpineCharacter spineChar;
		Hands hands;

		[HideInInspector]
		public Vector3 speechBubblePosition;

		public SpeechBubble SpeechBubble
		{
			get
			{
				return bubble;
			}
		}

		public NPCData NpcData
		{
			set
			{
				// The setter points the data back at this NPC and then restyles it. It uses
				// spineChar and hands, so the children must already have been fetched in Start.
				npcData = value;
				if (npcData != null)
				{
					npcData.npc = this;
					SetAppearance();
					UpdateArmor();
					EquipMeleeWeapon();
				}
			}
			get
			{
				return npcData;
			}
		}

		IEnumerator Start()
		{
			// Yielding once delays this work until the frame after the object starts.
			yield return null;

			// A leading '@' marks a language key: "@guard" looks up "guard". An empty name is left
			// unchanged.
			if (!string.IsNullOrEmpty(npcName) && npcName[0] == '@')
			{
				npcName = LanguageManager.Instance.GetLanguageString(npcName.Substring(1));
			}

			spineChar = GetComponentInChildren<SpineCharacter>();
			hands = GetComponentInChildren<Hands>();

			spineChar.Init();

			if (updateAtStart && npcData != null)
			{
				if (randomAppearance)
				{
					RandomizeAppearance();
				}
				SetAppearance();
				UpdateArmor();
				EquipMeleeWeapon();
			}
		}

		void RandomizeAppearance()
		{
			// Face and hair indices are picked within the lengths of the SpineCharacter arrays.
			// Facial hair reuses the hair colour, and the facial hair style is kept as it was.
			npcData.face = Random.Range(0, spineChar.faces.Length);
			npcData.hair = Random.Range(0, spineChar.hairs.Length);
			var col = Utils.GetRandomEnum<SpineCharacter.HairColor>();
			npcData.hairColor = col;
			npcData.facialHairColor = col;
			npcData.skinColor = Utils.GetRandomEnum<SpineCharacter.SkinColor>();
		}

		public void Speak(string text)
		{
			// A new bubble is taken only when there is none or its text differs, so repeating the
			// same line keeps the bubble that is already shown.
			if (!bubble || !bubble.CompareText(text))
			{
				if (bubble)
				{
					// Detaching the handler before ForceHide keeps the old bubble's Hide from
					// clearing the reference that is about to point at the new bubble.
					bubble.Hide -= OnBubbleHide;
					bubble.ForceHide();
				}
				bubble = GameManager.Instance.SpeechBubblePool;
				bubble.Init(transform, speechBubblePosition, text);
				bubble.Hide += OnBubbleHide;
			}
		}

		void OnBubbleHide(object sender, System.EventArgs args)
		{
			// Clearing the reference makes the next Speak call take a fresh bubble from the pool.
			bubble = null;
		}

		public void BecomeAgressive()
		{
			ai.BecomeAgressive();
		}

		public void OpenDialogue()
		{
			// This uses the NPC's own dialogue. Nothing opens while the AI is in the Agressive
			// state.
			if (npcData.dialogue && ai.CurrentState != HumanAI.State.Agressive)
			{
				npcData.dialogue.Open(transform, speechBubblePosition, this);
			}
		}

		public void OpenDialogue(Dialogue dialogue)
		{
			if (dialogue && ai.CurrentState != HumanAI.State.Agressive)
			{
				dialogue.Open(transform, speechBubblePosition, this);
			}
		}

		public void UpdateArmor()
		{
			spineChar.UpdateArmor(npcData.headEquip, npcData.backEquip, npcData.chestEquip, npcData.pantsEquip);
		}

		public void EquipMeleeWeapon()
		{
			// In the map editor no item stack is created, and the hands keep whatever they held.
			if (!SceneDefinitions.Instance.inMapEditor)
			{
				hands.MainHand = MenuManager.Instance.Inventory.CreateItemStack(npcData.meleeWeapon);
			}
		}

		public void EquipRangeWeapon()
		{
			if (!SceneDefinitions.Instance.inMapEditor)
			{
				hands.MainHand = MenuManager.Instance.Inventory.CreateItemStack(npcData.rangeWeapon);
			}
		}

		public void SetAppearance()
		{
			spineChar.SetFace(npcData.face);
			spineChar.SetHair(npcData.hair);
			spineChar.SetFacialHair(npcData.facialHair);
			spineChar.SetHairColor(npcData.hairColor);
			spineChar.SetFacialHairColor(npcData.facialHairColor);
			spineChar.SetSkinColor(npcData.skinColor);
		}
	}
}
