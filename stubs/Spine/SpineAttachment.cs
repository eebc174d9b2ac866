// Stand-in for SpineAttachment (spine-unity 2.x, global namespace): inspector attribute; stores its arguments.
using UnityEngine;

public class SpineAttachment : PropertyAttribute
{
	public bool currentSkinOnly;
	public bool returnAttachmentPath;
	public bool placeholdersOnly;
	public string slotField;
	public string dataField;

	public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "", string dataField = "")
	{
		this.currentSkinOnly = currentSkinOnly;
		this.returnAttachmentPath = returnAttachmentPath;
		this.placeholdersOnly = placeholdersOnly;
		this.slotField = slotField;
		this.dataField = dataField;
	}
}
