/*
 * Plain data record for one level's metadata, every field held as a string.
 */
using UnityEngine;

public class LevelInfo
{
	public string Id;
	public string Name;
	public string Author;
	public string AuthorName;
	public string AuthorTime;
	public string EditFlag;
	public string Laps;
	public string Checkpoints;
	public string Version;
	public string UploadTime;
	public string Hash;
}
