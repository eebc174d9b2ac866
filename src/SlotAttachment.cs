/// <summary>
/// Serializable pairing of a slot name with one attachment name.
/// </summary>
[System.Serializable]
public struct SlotAttachment {
	public string slot;
	public string attachment;
}
