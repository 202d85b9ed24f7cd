/*
 * Plain data record for one challenge on a track and its time to beat.
 */
using UnityEngine;

public class ChallengeItem
{
    public int Challenger;
    public int Track;
    public string PlayerName;
    public string TrackName;
    public System.DateTime ChallengeTime;
    public double TimeToBeat;
    public bool OfficialTrack;
}
