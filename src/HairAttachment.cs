/// <summary>
/// Holds two serializable strings, one for front hair and one for back hair.
/// </summary>
[System.Serializable]
public struct HairAttachment {
	public string frontHair;
	public string backHair;
}
