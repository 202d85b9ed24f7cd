/*
 * Plain data holder of public rating, count, time and last-played fields, without logic.
 */
using UnityEngine;

public class RatingItem
{
	public float Rating;

	public int RatingCount;

	public int Playcount;

	public double MyTime;

	public string LastPlayed;
}
