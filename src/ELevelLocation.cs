public enum ELevelLocation
{
	/// <summary>
	/// OFFICIAL is 0 and is therefore the default location.
	/// </summary>
	OFFICIAL,
	CACHE,
	EDITOR
}
