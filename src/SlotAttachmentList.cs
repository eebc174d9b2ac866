/// <summary>
/// Serializable pairing of a slot name with several attachment names.
/// </summary>
[System.Serializable]
public struct SlotAttachmentList {
	public string slot;
	public string[] attachments;
}
