/*
 * Controls how a Spine character looks: face, hair, facial hair, skin color and worn armor, and
 * copies most changes to an optional inventory-preview skeleton. Init must run first, directly or
 * through autoInit in Start, because it caches the SkeletonAnimation and skeleton data that every
 * other method uses. BuildDefaultSkin builds a base skin from the selected skin-color skin, the
 * underwear skin and, if enabled, a default armor skin. UpdateArmor then builds an equipped skin
 * from that base, layers the equipped items' attachments on top and shows or hides hair for the
 * helmet. Hair and facial hair names are found by color first, then by style index, and an empty
 * name clears the slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;


/// <summary>
/// One color's set of hair styles; the outer hairs array on SpineCharacter is indexed by HairColor.
/// </summary>
[System.Serializable]
public struct HairList {
	public HairAttachment[] hairs;
}

[System.Serializable]
public struct FacialHairList {
	/// <summary>
	/// Facial hair attachment names for one color, indexed by selectedFacialHair; an empty string
	/// clears the facial hair slot.
	/// </summary>
	public string[] facialHairs;
}

public class SpineCharacter : MonoBehaviour {
	/// <summary>
	/// The numeric values index hairs and facialHairs, and the Next/Previous color methods wrap
	/// using the count of values, so both arrays need one entry per value.
	/// </summary>
	public enum HairColor {
		Black,
		Brown,
		Redhead,
		Blonde,
		White
	}

	/// <summary>
	/// The numeric values index skins, and NextSkinColor and PreviousSkinColor wrap over every
	/// value.
	/// </summary>
	public enum SkinColor {
		White,
		Brown,
		Black,
		Pale,
		Yellow
	}

	public Gender gender;
	[Tooltip("Reference to the skeleton of the character preview in inventory window.")]
	public SkeletonAnimation invSkeleton;

	[Header("Face")]
	public int selectedFace;
	[SpineSlot]
	public string faceSlot;
	[SpineAttachment(slotField="faceSlot")]
	public string[] faces;

	[Header("Hair")]
	public int selectedHair;
	public HairColor selectedHairColor;
	[SpineSlot]
	public string frontHairSlot;
	[SpineSlot]
	public string backHairSlot;
	/// <summary>
	/// Indexed as hairs[color].hairs[style], so every color's list needs at least selectedHair + 1
	/// entries, or changing color goes out of range.
	/// </summary>
	public HairList[] hairs;

	[Header("Facial Hair")]
	public int selectedFacialHair;
	public HairColor selectedFacialHairColor;
	[SpineSlot]
	public string facialHairSlot;
	public FacialHairList[] facialHairs;

	[Header("Body")]
	public SkinColor selectedSkinColor;
	/// <summary>
	/// For each slot, BuildDefaultSkin gives the j-th name here to the j-th attachment of the
	/// skin-color skin, sorted by attachment name, so these names must follow that sorted order and
	/// cover every attachment.
	/// </summary>
	public SlotAttachmentList[] bodyParts;

	/// <summary>
	/// Indexed by SkinColor; skinName is looked up in the skeleton data.
	/// </summary>
	[Header("Skin Color Map")]
	public SkinColorList[] skins;

	/// <summary>
	/// When set, Start subscribes to inventory changes and applies the current equipment once.
	/// </summary>
	[Header("Armor")]
	public bool updateArmors;
	[SpineSlot]
	public string headEquip;
	public SlotAttachment[] backEquip;
	public SlotAttachment[] chestEquip;
	public SlotAttachment[] pantsEquip;

	[Header("Underwear")]
	[SpineSkin]
	public string underwearSkin;
	public SlotAttachment[] underwearEquip;

	[Header("Default Armor")]
	public bool useDefaultArmor;
	[SpineSkin]
	public string defaultArmorSkin;

	public bool autoInit;
	public bool changeManForWoman;

	private SkeletonAnimation skel;
	private SkeletonData data;
	private Skin defaultSkin;
	/// <summary>
	/// Set only by UpdateArmor from the helmet. SetHair honors it, but NextHair, PreviousHair and
	/// the hair-color methods ignore it.
	/// </summary>
	private bool removeHair;

	/// <summary>
	/// Order matters: skel and data must be cached first, and ManForWoman edits hair names before
	/// SetHair reads them. SetSkinColor calls BuildDefaultSkin again, so the base skin is built
	/// twice here. Facial hair is applied only for males.
	/// </summary>
	public void Init() {
		skel = GetComponent<SkeletonAnimation>();
		data = skel.skeletonDataAsset.GetSkeletonData(true);
		
		if(changeManForWoman && gender == Gender.Female)
			ManForWoman();

		BuildDefaultSkin();
		SetFace(selectedFace);
		SetHair(selectedHair);
		SetHairColor(selectedHairColor);
		SetSkinColor(selectedSkinColor);
		if(gender == Gender.Male) {
			SetFacialHair(selectedFacialHair);
			SetFacialHairColor(selectedFacialHairColor);
		}
	}

	/// <summary>
	/// UpdateArmorChanged uses skel, data and defaultSkin, so with updateArmors on but autoInit
	/// off, Init must already have run before Start.
	/// </summary>
	private void Start() {
		if(autoInit)
			Init();
		if(updateArmors) {
			MenuManager.Instance.Inventory.InventoryChanged += new EventHandler(UpdateArmorChanged);
			UpdateArmorChanged(null, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Replaces the first "/Man" in each front and back hair name with "/Woman". For example,
	/// "Humano/Man/Hair1" has pos 6 and becomes "Humano" + "/Woman" + "/Hair1"; pos + 4 skips the
	/// four characters of "/Man". A match at index 0 is left alone because pos must be positive.
	/// HairList is a struct, but its hairs field is an array, so the edits reach the shared array;
	/// each edited entry v is assigned back to its element.
	/// </summary>
	private void ManForWoman() {
		foreach(var hair in hairs) {
			for(int i = 0; i < hair.hairs.Length; i++) {
				int pos = hair.hairs[i].frontHair.IndexOf("/Man");
				if(pos > 0) {
					HairAttachment v = hair.hairs[i];
					v.frontHair = hair.hairs[i].frontHair.Substring(0, pos) + "/Woman" + hair.hairs[i].frontHair.Substring(pos + 4);
					hair.hairs[i] = v;
				}
				pos = hair.hairs[i].backHair.IndexOf("/Man");
				if(pos > 0) {
					HairAttachment v = hair.hairs[i];
					v.backHair = hair.hairs[i].backHair.Substring(0, pos) + "/Woman" + hair.hairs[i].backHair.Substring(pos + 4);
					hair.hairs[i] = v;
				}
			}
		}
	}

	/// <summary>
	/// The base skin is built in layers on one new Skin: body parts from the skin-color skin, then
	/// underwear, then the back, chest and pants slots, then default armor if enabled. It is
	/// finally set on both skeletons, which replaces any equipped skin that UpdateArmor set.
	/// </summary>
	public void BuildDefaultSkin() {
		defaultSkin = new Skin("Default Skin");
		List<Attachment> attachments = new List<Attachment>();
		Skin all = data.FindSkin(skins[(int)selectedSkinColor].skinName);
		for(int i = 0; i < bodyParts.Length; i++) {
			attachments.Clear();
			int slotIndex = data.FindSlotIndex(bodyParts[i].slot);
			all.FindAttachmentsForSlot(slotIndex, attachments);
			attachments = attachments.OrderBy((a) => a.Name).ToList();
			for(int j = 0; j < attachments.Count; j++) {
				defaultSkin.AddAttachment(slotIndex, bodyParts[i].attachments[j], attachments[j]);
			}
		}

		// From here, `all` stays the underwear skin through the back, chest and pants loops below,
		// until default armor reassigns it.
		all = data.FindSkin(underwearSkin);
		for(int i = 0; i < underwearEquip.Length; i++) {
			attachments.Clear();
			int slotIndex = data.FindSlotIndex(underwearEquip[i].slot);
			all.FindAttachmentsForSlot(slotIndex, attachments);
			// Every attachment the underwear skin has for the slot is added under the same single
			// name.
			for(int j = 0; j < attachments.Count; j++) {
				defaultSkin.AddAttachment(slotIndex, underwearEquip[i].attachment, attachments[j]);
			}
		}

		for(int i = 0; i < backEquip.Length; i++) {
			attachments.Clear();
			int slotIndex = data.FindSlotIndex(backEquip[i].slot);
			// The name is first registered with a null attachment, so the slot has an entry even
			// when the underwear skin has nothing for it. Any underwear attachment for the slot is
			// then added under the same name.
			defaultSkin.AddAttachment(slotIndex, backEquip[i].attachment, null);
			all.FindAttachmentsForSlot(slotIndex, attachments);
			for(int j = 0; j < attachments.Count; j++) {
				defaultSkin.AddAttachment(slotIndex, backEquip[i].attachment, attachments[j]);
			}
		}

		for(int i = 0; i < chestEquip.Length; i++) {
			attachments.Clear();
			int slotIndex = data.FindSlotIndex(chestEquip[i].slot);
			defaultSkin.AddAttachment(slotIndex, chestEquip[i].attachment, null);
			all.FindAttachmentsForSlot(slotIndex, attachments);
			for(int j = 0; j < attachments.Count; j++) {
				defaultSkin.AddAttachment(slotIndex, chestEquip[i].attachment, attachments[j]);
			}
		}

		for(int i = 0; i < pantsEquip.Length; i++) {
			attachments.Clear();
			int slotIndex = data.FindSlotIndex(pantsEquip[i].slot);
			defaultSkin.AddAttachment(slotIndex, pantsEquip[i].attachment, null);
			all.FindAttachmentsForSlot(slotIndex, attachments);
			for(int j = 0; j < attachments.Count; j++) {
				defaultSkin.AddAttachment(slotIndex, pantsEquip[i].attachment, attachments[j]);
			}
		}
		
		// Default armor attachments are added under the same back, chest and pants names already
		// used above.
		if(useDefaultArmor) {
			all = data.FindSkin(defaultArmorSkin);
			for(int i = 0; i < backEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(backEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				for(int j = 0; j < attachments.Count; j++) {
					defaultSkin.AddAttachment(slotIndex, backEquip[i].attachment, attachments[j]);
				}
			}

			for(int i = 0; i < chestEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(chestEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				for(int j = 0; j < attachments.Count; j++) {
					defaultSkin.AddAttachment(slotIndex, chestEquip[i].attachment, attachments[j]);
				}
			}

			for(int i = 0; i < pantsEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(pantsEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				for(int j = 0; j < attachments.Count; j++) {
					defaultSkin.AddAttachment(slotIndex, pantsEquip[i].attachment, attachments[j]);
				}
			}
		}

		skel.skeleton.SetSkin(defaultSkin);
		if(invSkeleton)
			invSkeleton.skeleton.SetSkin(defaultSkin);
	}

	/// <summary>
	/// Ignores sender and args; reads the current head, back, chest and pants visuals from the
	/// inventory and passes them on.
	/// </summary>
	public void UpdateArmorChanged(object sender, EventArgs args) {
		Inventory i = MenuManager.Instance.Inventory;
		UpdateArmor(i.GetHeadVisual(), i.GetBackVisual(), i.GetChestVisual(), i.GetPantsVisual());
	}
 
	/// <summary>
	/// Null items leave the base skin's entries for that slot as they are. The head is handled on
	/// the skeleton itself through headEquip, not through newSkin, and this happens before newSkin
	/// is set.
	/// </summary>
	public void UpdateArmor(Armor head, Armor back, Armor chest, Armor pants) {
		Skin newSkin = new Skin("EquippedSkin", defaultSkin);
		List<Attachment> attachments = new List<Attachment>();
		Skin all = null;

		if(head) {
			// The helmet decides whether hair shows; SetHair reapplies the current style with the
			// new removeHair value.
			removeHair = head.removeHair;
			SetHair(selectedHair);
			// The attachment name is built from the gender. For example, a male with head.skin
			// "Helm" gets "Humano/Man/Helm".
			skel.skeleton.SetAttachment(headEquip, "Humano/" + ((gender == Gender.Male) ? "Man/" : "Woman/") + head.skin);
			if(invSkeleton)
				invSkeleton.skeleton.SetAttachment(headEquip, "Humano/" + ((gender == Gender.Male) ? "Man/" : "Woman/") + head.skin);
		}
		else {
			removeHair = false;
			SetHair(selectedHair);
			skel.skeleton.SetAttachment(headEquip, null);
			if(invSkeleton)
				invSkeleton.skeleton.SetAttachment(headEquip, null);
		}
		if(back) {
			all = data.FindSkin(back.skin);
			for(int i = 0; i < backEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(backEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				for(int j = 0; j < attachments.Count; j++) {
					newSkin.AddAttachment(slotIndex, backEquip[i].attachment, attachments[j]);
				}
			}
		}
		if(chest) {
			all = data.FindSkin(chest.skin);
			for(int i = 0; i < chestEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(chestEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				// Unlike back and pants, a chest item with no attachments for a slot registers
				// null there instead of keeping the base skin's entry.
				if(attachments.Count == 0)
					newSkin.AddAttachment(slotIndex, chestEquip[i].attachment, null);
				else
					for(int j = 0; j < attachments.Count; j++) {
						newSkin.AddAttachment(slotIndex, chestEquip[i].attachment, attachments[j]);
					}
			}
		}
		if(pants) {
			all = data.FindSkin(pants.skin);
			for(int i = 0; i < pantsEquip.Length; i++) {
				attachments.Clear();
				int slotIndex = data.FindSlotIndex(pantsEquip[i].slot);
				all.FindAttachmentsForSlot(slotIndex, attachments);
				for(int j = 0; j < attachments.Count; j++) {
					newSkin.AddAttachment(slotIndex, pantsEquip[i].attachment, attachments[j]);
				}
			}
		}

		skel.skeleton.SetSkin(newSkin);
		if(invSkeleton)
			invSkeleton.skeleton.SetSkin(newSkin);
	}

	/// <summary>
	/// No bounds check is done, so index must be valid in faces.
	/// </summary>
	public void SetFace(int index) {
		selectedFace = index;
		skel.skeleton.SetAttachment(faceSlot, faces[selectedFace]);
		if(invSkeleton)
			invSkeleton.skeleton.SetAttachment(faceSlot, faces[selectedFace]);
	}
	/// <summary>
	/// Wraps to the start; for example, with three faces, 2 goes to 3, which becomes 0. Only the
	/// main skeleton is updated, not invSkeleton.
	/// </summary>
	public void NextFace() {
		selectedFace++;
		if(selectedFace > faces.Length - 1) {
			selectedFace = 0;
		}
		skel.skeleton.SetAttachment(faceSlot, faces[selectedFace]);
	}
	/// <summary>
	/// Wraps from 0 to the last face; only the main skeleton is updated.
	/// </summary>
	public void PreviousFace() {
		selectedFace--;
		if(selectedFace < 0) {
			selectedFace = faces.Length - 1;
		}
		skel.skeleton.SetAttachment(faceSlot, faces[selectedFace]);
	}

	/// <summary>
	/// The slot is cleared when a helmet hides hair or when the style's name is empty. Front and
	/// back hair are checked separately.
	/// </summary>
	public void SetHair(int index) {
		selectedHair = index;
		skel.skeleton.SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		if(invSkeleton) {
			invSkeleton.skeleton.SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			invSkeleton.skeleton.SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
	}
	/// <summary>
	/// Wraps within the current color's style list and updates only the main skeleton.
	/// </summary>
	public void NextHair() {
		selectedHair++;
		if(selectedHair > hairs[(int)selectedHairColor].hairs.Length - 1) {
			selectedHair = 0;
		}
		skel.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}
	public void PreviousHair() {
		selectedHair--;
		if(selectedHair < 0) {
			selectedHair = hairs[(int)selectedHairColor].hairs.Length - 1;
		}
		skel.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}

	/// <summary>
	/// Keeps the current style index, so the new color's list must have that index.
	/// </summary>
	public void SetHairColor(HairColor color) {
		selectedHairColor = color;
		skel.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		if(invSkeleton) {
			invSkeleton.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			invSkeleton.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
	}
	/// <summary>
	/// Wraps using the enum's value count; for example, White (4) + 1 = 5 is greater than 4, so it
	/// becomes Black.
	/// </summary>
	public void NextHairColor() {
		selectedHairColor = selectedHairColor + 1;
		if((int)selectedHairColor > Enum.GetValues(typeof(HairColor)).Length - 1) {
			selectedHairColor = HairColor.Black;
		}
		skel.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}
	/// <summary>
	/// Going below Black (0) wraps to the last value, White (4).
	/// </summary>
	public void PreviousHairColor() {
		selectedHairColor = selectedHairColor - 1;
		if((int)selectedHairColor < 0) {
			selectedHairColor = (HairColor)(Enum.GetValues(typeof(HairColor)).Length - 1);
		}
		skel.skeleton.SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		skel.skeleton.SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == string.Empty) ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}

	/// <summary>
	/// Does nothing for females; otherwise the style is picked from the current facial hair color's
	/// list.
	/// </summary>
	public void SetFacialHair(int index) {
		if(gender != Gender.Female) {
			selectedFacialHair = index;
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
			if(invSkeleton)
				invSkeleton.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	/// <summary>
	/// Wraps within the current color's list, and only for non-female characters; only the main
	/// skeleton is updated.
	/// </summary>
	public void NextFacialHair() {
		if(gender != Gender.Female) {
			selectedFacialHair++;
			if(selectedFacialHair > facialHairs[(int)selectedFacialHairColor].facialHairs.Length - 1) {
				selectedFacialHair = 0;
			}
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	public void PreviousFacialHair() {
		if(gender != Gender.Female) {
			selectedFacialHair--;
			if(selectedFacialHair < 0) {
				selectedFacialHair = facialHairs[(int)selectedFacialHairColor].facialHairs.Length - 1;
			}
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	/// <summary>
	/// Keeps selectedFacialHair, so the new color's list must have that index.
	/// </summary>
	public void SetFacialHairColor(HairColor color) {
		if(gender != Gender.Female) {
			selectedFacialHairColor = color;
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
			if(invSkeleton)
				invSkeleton.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	/// <summary>
	/// Wraps the same way as NextHairColor, over the HairColor values.
	/// </summary>
	public void NextFacialHairColor() {
		if(gender != Gender.Female) {
			selectedFacialHairColor = selectedFacialHairColor + 1;
			if((int)selectedFacialHairColor > Enum.GetValues(typeof(HairColor)).Length - 1) {
				selectedFacialHairColor = HairColor.Black;
			}
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	public void PreviousFacialHairColor() {
		if(gender != Gender.Female) {
			selectedFacialHairColor = selectedFacialHairColor - 1;
			if((int)selectedFacialHairColor < 0) {
				selectedFacialHairColor = (HairColor)(Enum.GetValues(typeof(HairColor)).Length - 1);
			}
			skel.skeleton.SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == string.Empty) ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	/// <summary>
	/// Rebuilding sets defaultSkin on both skeletons, which replaces any equipped skin until
	/// UpdateArmor runs again.
	/// </summary>
	public void SetSkinColor(SkinColor color) {
		selectedSkinColor = color;
		BuildDefaultSkin();
	}
	/// <summary>
	/// Wraps from Yellow (4) back to White (0), then rebuilds the base skin for both skeletons.
	/// </summary>
	public void NextSkinColor() {
		selectedSkinColor = selectedSkinColor + 1;
		if((int)selectedSkinColor > Enum.GetValues(typeof(SkinColor)).Length - 1) {
			selectedSkinColor = SkinColor.White;
		}
		BuildDefaultSkin();
	}
	/// <summary>
	/// Wraps from White (0) to Yellow (4) and rebuilds.
	/// </summary>
	public void PreviousSkinColor() {
		selectedSkinColor = selectedSkinColor - 1;
		if((int)selectedSkinColor < 0) {
			selectedSkinColor = (SkinColor)(Enum.GetValues(typeof(SkinColor)).Length - 1);
		}
		BuildDefaultSkin();
	}
}
