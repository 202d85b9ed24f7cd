/// <summary>
/// Stored as a byte, with implicit values 0 to 5; inserting a member shifts every later value.
/// </summary>
public enum EEditorSettings : byte
{
	COLOR_00,
	COLOR_01,
	ROTATION,
	TEXT,
	CHECKBOX,
	INT_FIELD
}
