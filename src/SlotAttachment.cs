// A Spine slot and the name of the attachment used in it.
[System.Serializable]
public struct SlotAttachment {
	public string slot;
	public string attachment;
}
