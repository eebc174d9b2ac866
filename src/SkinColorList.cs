/// <summary>
/// Serializable record naming one skin.
/// </summary>
[System.Serializable]
public struct SkinColorList {
	public string skinName;
}
