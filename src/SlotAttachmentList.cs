// A Spine slot and the names given to its attachments, in the order of their names in the skin.
[System.Serializable]
public struct SlotAttachmentList {
	public string slot;
	public string[] attachments;
}
