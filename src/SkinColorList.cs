// The Spine skin of a skin color (indexed by SpineCharacter.SkinColor).
[System.Serializable]
public struct SkinColorList {
	public string skinName;
}
